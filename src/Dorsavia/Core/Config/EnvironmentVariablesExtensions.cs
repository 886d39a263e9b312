using Dorsavia.Core.Config.EnvironmentVariables;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Config;

 /// <summary>
 /// Provides extension methods to register environment variables with given prefix
 /// with the Dorsavia configuration builder.
 /// </summary>
 public static class EnvironmentVariablesExtensions
 {
    /// <summary>
    /// Adds environment variables with a given prefix to the <see cref="DorsaviaConfigurationBuilder"/>.
    /// </summary>
    /// <param name="builder">The Dorsavia builder to add to.</param>
    /// <param name="prefix">The prefix to filter the environment variables by.</param>
    /// <returns>The Dorsavia builder.</returns>
    /// <remarks>The prefix is matched against environment variables case-insensitively.</remarks>
    public static DorsaviaConfigurationBuilder AddEnvironmentVariables(this DorsaviaConfigurationBuilder builder, string prefix)
    {
        ThrowHelper.ThrowIfNull(builder);
        ThrowHelper.ThrowIfNullOrWhitespace(prefix);
        // The prefix filters which variables are read; an empty prefix is rejected rather than
        // meaning "all variables".
        return builder.Add(new EnvironmentVariablesConfigurationSource(prefix));
    }

    /// <summary>
    /// Adds environment variables with a given prefix to the <see cref="DorsaviaConfigurationBuilder"/>.
    /// </summary>
    /// <param name="builder">The Dorsavia builder to add to.</param>
    /// <param name="reader">The environment variable reader.</param>
    /// <param name="prefix">The prefix to filter the environment variables by.</param>
    /// <returns>The Dorsavia builder.</returns>
    /// <remarks>The prefix is matched agains environment variables case-insensitively.</remarks>
    internal static DorsaviaConfigurationBuilder AddEnvironmentVariables(this DorsaviaConfigurationBuilder builder, IEnvironmentVariableReader reader, string prefix)
    {
        ThrowHelper.ThrowIfNull(builder);
        ThrowHelper.ThrowIfNullOrWhitespace(prefix);
        // This overload takes a reader so that tests can supply the variables.
        return builder.Add(new EnvironmentVariablesConfigurationSource(reader, prefix));
    }

    /// <summary>
    /// Adds environment variables with a given prefix to the <see cref="AsyncDorsaviaConfigurationBuilder"/>.
    /// </summary>
    /// <param name="builder">The Dorsavia builder to add to.</param>
    /// <param name="prefix">The prefix to filter the environment variables by.</param>
    /// <returns>The Dorsavia builder.</returns>
    /// <remarks>The prefix is matched against environment variables case-insensitively.</remarks>
    public static AsyncDorsaviaConfigurationBuilder AddEnvironmentVariables(this AsyncDorsaviaConfigurationBuilder builder, string prefix)
    {
        ThrowHelper.ThrowIfNull(builder);

        // prefix is validated by the synchronous overload.
        builder.SynchronousBuilder.AddEnvironmentVariables(prefix);
        return builder;
    }


    /// <summary>
    /// Adds environment variables with a given prefix to the <see cref="AsyncDorsaviaConfigurationBuilder"/>.
    /// </summary>
    /// <param name="builder">The Dorsavia builder to add to.</param>
    /// <param name="reader">The environment variable reader.</param>
    /// <param name="prefix">The prefix to filter the environment variables by.</param>
    /// <returns>The Dorsavia builder.</returns>
    /// <remarks>The prefix is matched agains environment variables case-insensitively.</remarks>
    internal static AsyncDorsaviaConfigurationBuilder AddEnvironmentVariables(this AsyncDorsaviaConfigurationBuilder builder, IEnvironmentVariableReader reader, string prefix)
    {
        ThrowHelper.ThrowIfNull(builder);

        builder.SynchronousBuilder.AddEnvironmentVariables(reader, prefix);
        return builder;
    }
 }
