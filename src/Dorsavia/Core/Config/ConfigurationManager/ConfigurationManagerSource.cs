using System.Collections.Specialized;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Memory;

namespace Dorsavia.Core.Config.ConfigurationManager;

/// <summary>
/// A section of the application's configuration file (app.config), declared with
/// <c>System.Configuration.NameValueSectionHandler</c> and holding <c>add key value</c> entries.
/// </summary>
public class ConfigurationManagerSource : IConfigurationSource
{
    private readonly string _sectionName;

    public ConfigurationManagerSource(string sectionName)
    {
        _sectionName = sectionName;
    }

    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        // GetSection returns null for an undeclared section, and the cast yields null for a
        // section of another handler type. Both cases throw here.
        var section = global::System.Configuration.ConfigurationManager.GetSection(_sectionName) as NameValueCollection
            ?? throw new InvalidOperationException($"Configuration section '{_sectionName}' was not found.");
        // NameValueCollection has already merged repeated keys; its indexer returns their values
        // joined by commas.
        var data = section.AllKeys.Select(key => new KeyValuePair<string, string?>(key!, section[key]));
        return new MemoryConfigurationSource { InitialData = data }.Build(builder);
    }
}
