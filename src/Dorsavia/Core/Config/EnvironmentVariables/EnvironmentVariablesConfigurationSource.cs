using System.Collections;
using Microsoft.Extensions.Configuration;

namespace Dorsavia.Core.Config.EnvironmentVariables;

/// <summary>
/// Reads the process's environment variables.
/// </summary>
internal interface IEnvironmentVariableReader
{
    IDictionary GetEnvironmentVariables();
}

internal class EnvironmentVariableReader : IEnvironmentVariableReader
{
    public IDictionary GetEnvironmentVariables() => Environment.GetEnvironmentVariables();
}

/// <summary>
/// Environment variables whose names start with a prefix, matched case-insensitively. The prefix
/// is removed from the key, and "__" separates sections as in other configuration sources.
/// </summary>
public class EnvironmentVariablesConfigurationSource : IConfigurationSource
{
    private readonly IEnvironmentVariableReader _reader;
    private readonly string _prefix;

    public EnvironmentVariablesConfigurationSource(string prefix)
        : this(new EnvironmentVariableReader(), prefix)
    {
    }

    internal EnvironmentVariablesConfigurationSource(IEnvironmentVariableReader reader, string prefix)
    {
        _reader = reader;
        _prefix = prefix;
    }

    public IConfigurationProvider Build(IConfigurationBuilder builder) => new Provider(this);

    private class Provider(EnvironmentVariablesConfigurationSource source) : ConfigurationProvider
    {
        public override void Load()
        {
            foreach (DictionaryEntry variable in source._reader.GetEnvironmentVariables())
            {
                var name = (string)variable.Key;
                if (name.StartsWith(source._prefix, StringComparison.OrdinalIgnoreCase))
                    Data[name[source._prefix.Length..].Replace("__", ConfigurationPath.KeyDelimiter)] = variable.Value as string;
            }
        }
    }
}
