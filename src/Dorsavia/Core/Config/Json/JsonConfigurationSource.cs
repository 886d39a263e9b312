namespace Dorsavia.Core.Config.Json;

/// <summary>
/// A JSON file of Dorsavia settings.
/// </summary>
public class JsonConfigurationSource : Microsoft.Extensions.Configuration.Json.JsonConfigurationSource
{
}
