using Microsoft.Extensions.Configuration;

namespace Dorsavia.Core.Config.ConfigurationSection;

/// <summary>
/// One section of an application's <see cref="IConfiguration"/>, read as the Dorsavia settings.
/// </summary>
public class ConfigurationSectionSource : IConfigurationSource
{
    public IConfiguration Configuration { get; set; } = null!;

    /// <summary>
    /// Name of the section; "Dorsavia" unless set.
    /// </summary>
    public string SectionName { get; set; } = "Dorsavia";

    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        return new ChainedConfigurationSource { Configuration = Configuration.GetSection(SectionName) }.Build(builder);
    }
}
