/*
 * Puts the System.IO calls that token storage and data protection need behind IFileSystem, and
 * FileSystem forwards each member to the matching System.IO call. The global:: aliases are needed
 * because inside Dorsavia.Core.System.IO the name System resolves to Dorsavia.Core.System, not to
 * the framework namespace.
 */
using IOFile = global::System.IO.File;
using IODirectory = global::System.IO.Directory;
using IOPath = global::System.IO.Path;

namespace Dorsavia.Core.System.IO;

/// <summary>
/// The file operations the token store and the data protectors use.
/// </summary>
internal interface IFileSystem
{
    string Combine(params string[] paths);
    void CreateDirectory(string path);
    void Delete(string path);
    void DeleteDirectoryIfEmpty(string path);
    bool FileExists(string path);
    string ReadAllText(string path);
    Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken);
    void WriteAllText(string path, string contents);
    Task WriteAllTextAsync(string path, string contents, CancellationToken cancellationToken);
}

/// <summary>
/// <see cref="IFileSystem"/> over the real file system.
/// </summary>
internal class FileSystem : IFileSystem
{
    /// <summary>
    /// When a later segment is rooted, Path.Combine drops the earlier ones, so Combine("a", "/b")
    /// gives "/b".
    /// </summary>
    public string Combine(params string[] paths) => IOPath.Combine(paths);

    public void CreateDirectory(string path) => IODirectory.CreateDirectory(path);

    public void Delete(string path) => IOFile.Delete(path);

    /// <summary>
    /// A missing directory, or one holding any file or subdirectory, is left in place without
    /// error, because Directory.Delete without recursion throws on a non-empty directory.
    /// </summary>
    public void DeleteDirectoryIfEmpty(string path)
    {
        if (IODirectory.Exists(path) && !IODirectory.EnumerateFileSystemEntries(path).Any())
            IODirectory.Delete(path);
    }

    public bool FileExists(string path) => IOFile.Exists(path);

    public string ReadAllText(string path) => IOFile.ReadAllText(path);

    public Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken) => IOFile.ReadAllTextAsync(path, cancellationToken);

    public void WriteAllText(string path, string contents) => IOFile.WriteAllText(path, contents);

    public Task WriteAllTextAsync(string path, string contents, CancellationToken cancellationToken) => IOFile.WriteAllTextAsync(path, contents, cancellationToken);
}
