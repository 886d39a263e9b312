namespace Dorsavia.Core.Builder;

/// <summary>
/// Builds the User-Agent of the SDK's HTTP requests: the application's product token, if given,
/// followed by the SDK's own.
/// </summary>
public class UserAgentBuilder
{
    private string? _application;

    public UserAgentBuilder WithApplication(string name, Version version)
    {
        Validation.ThrowHelper.ThrowIfNullOrWhitespace(name);
        _application = $"{name}/{Validation.ThrowHelper.ThrowIfNull(version)}";
        return this;
    }

    internal string Build()
    {
        var sdk = typeof(UserAgentBuilder).Assembly.GetName();
        var sdkToken = $"{sdk.Name}/{sdk.Version}";
        return _application == null ? sdkToken : $"{_application} {sdkToken}";
    }
}
