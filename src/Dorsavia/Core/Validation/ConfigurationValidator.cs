using Dorsavia.Core.Config;

namespace Dorsavia.Core.Validation;

/// <summary>
/// Base of the configuration validators. Every failure is an <see cref="ArgumentException"/>
/// whose message starts with the validator's prefix.
/// </summary>
internal abstract class ConfigurationValidator<T>
{
    private readonly string _messagePrefix;

    protected ConfigurationValidator(string messagePrefix)
    {
        _messagePrefix = messagePrefix;
    }

    internal abstract void Validate(T configuration);

    protected string FormatMessage(string message) => $"{_messagePrefix} {message}";

    protected void NotNull(object? value, string name)
    {
        if (value == null)
            throw new ArgumentException(FormatMessage($"{name} is required"), name);
    }

    protected void NotNullOrWhitespace(string? value, string name)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentException(FormatMessage($"{name} is required"), name);
    }

    /// <summary>
    /// Checks the settings every OIDC flow needs: client id and token endpoint, and the JWKS URI
    /// when id tokens are validated.
    /// </summary>
    protected void ValidateOidc(IOidcConfig configuration, bool validatesIdToken)
    {
        NotNullOrWhitespace(configuration.IdpOAuthClientId, nameof(configuration.IdpOAuthClientId));
        NotNull(configuration.IdpOAuthTokenUrl, nameof(configuration.IdpOAuthTokenUrl));
        if (validatesIdToken)
            NotNull(configuration.IdpJwksUri, nameof(configuration.IdpJwksUri));
    }
}
