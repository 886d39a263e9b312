namespace Dorsavia.Core.Config;

/// <summary>
/// Settings of the licensing service.
/// </summary>
public interface ILicensingApiConfig : IConfig
{
    Uri? LicensingApiUrl { get; }
    string LicenseCheckoutHttpClientName { get; }
}
