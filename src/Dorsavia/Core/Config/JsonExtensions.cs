using System.IO;
using Dorsavia.Core.Config.Json;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Config;

/// <summary>
/// Extension methods for building configuration from JSON.
/// </summary>
public static class JsonExtensions
{
    /// <summary>
    /// Adds a JSON configuration source to <see cref="DorsaviaConfigurationBuilder"/>.
    /// </summary>
    /// <param name="builder">The <see cref="DorsaviaConfigurationBuilder"/> to add to.</param>
    /// <param name="filePath">Path relative to the base path stored in
    /// <see cref="DorsaviaConfigurationBuilder.BasePath"/>
    /// of the <see cref="DorsaviaConfigurationBuilder"/> of the file.</param>
    /// <returns>The same builder.</returns>
    /// <exception cref="FileNotFoundException">The file at path doesn't exist.</exception>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="builder" /> or
    /// <paramref name="filePath" /> is
    /// <c>null</c>
    /// .
    /// </exception>
    public static DorsaviaConfigurationBuilder AddJsonFile(
        this DorsaviaConfigurationBuilder builder,
        string filePath)
    {
        ThrowHelper.ThrowIfNull(builder);
        ThrowHelper.ThrowIfNull(filePath);
        // The existence check is done here, so Optional = true below never hides a missing file at
        // this point.
        ThrowHelper.ThrowIfFileNotExists(filePath);

        var source = new JsonConfigurationSource
        {
            Path = filePath,
            ReloadOnChange = false,
            Optional = true,
            FileProvider = null
        };

        // With no FileProvider, this creates one for the file's directory and reduces Path to the
        // file name.
        source.ResolveFileProvider();
        builder.Add(source);
        return builder;
    }

    /// <summary>
    /// Adds a JSON configuration source to <see cref="AsyncDorsaviaConfigurationBuilder"/>.
    /// </summary>
    /// <param name="builder">The <see cref="AsyncDorsaviaConfigurationBuilder"/> to add to.</param>
    /// <param name="filePath">Path relative to the base path stored in
    /// <see cref="DorsaviaConfigurationBuilder.BasePath"/>
    /// of the <see cref="DorsaviaConfigurationBuilder"/> within the async builders
    /// <see cref="AsyncDorsaviaConfigurationBuilder.SynchronousBuilder"/> of the file.</param>
    /// <returns>The same builder.</returns>
    /// <exception cref="FileNotFoundException">The file at path doesn't exist.</exception>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="builder" /> or
    /// <paramref name="filePath" /> is
    /// <c>null</c>
    /// .
    /// </exception>
    public static AsyncDorsaviaConfigurationBuilder AddJsonFile(
        this AsyncDorsaviaConfigurationBuilder builder,
        string filePath)
    {
        ThrowHelper.ThrowIfNull(builder);

        builder.SynchronousBuilder.AddJsonFile(filePath);
        return builder;
    }
}
