namespace Dorsavia.Core.Config;

/// <summary>
/// General settings of the SDK.
/// </summary>
public interface IConfig
{
    /// <summary>
    /// Root folder of stored tokens and keys; null for the local application data folder.
    /// </summary>
    string? TokenPath { get; }

    /// <summary>
    /// Timeout of the SDK's HTTP requests.
    /// </summary>
    TimeSpan HttpTimeoutSecondsTimeSpan { get; }
}
