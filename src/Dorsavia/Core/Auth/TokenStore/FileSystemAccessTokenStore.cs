using System.Text.Json;
using System.Threading;
using Microsoft.Extensions.Logging;
using Dorsavia.Core.Config;
using Dorsavia.Core.DataProtection;
using Dorsavia.Core.System.IO;
using Dorsavia.Core.Validation;

namespace Dorsavia.Core.Auth.TokenStore;

/// <summary>
/// Stores the user's access token to file system.
/// </summary>
internal class FileSystemAccessTokenStore : IAccessTokenStore, IDisposable
{
    private readonly string _filePath;
    private readonly string _tokenFolderPath;

    private TokenResponse? _token;
    private readonly IFileSystem _fileSystem;
    private readonly IAccessTokenProtector? _dataProtector;

    private bool _disposed = false;

    private readonly string _storedTokenFileName = "access_token.json";
    private const string SUBFOLDER = "authn";

    /// <inheritdoc/>
    public TokenResponse? Token => _token;

    /// <summary>
    /// Uses the configured token path, or application's local data folder, to store tokens.
    /// Token folder path is <c>{root}\{appName}\authn</c>.
    /// Access token filename is <c>access_token.json</c>.
    /// </summary>
    /// <param name="appName"></param>
    /// <param name="fileSystem"></param>
    /// <param name="config"></param>
    /// <param name="dataProtector"></param>
    internal FileSystemAccessTokenStore(string appName, IFileSystem fileSystem, IConfig config, IAccessTokenProtector? dataProtector)
        : this(appName, null, config, fileSystem, dataProtector)
    {
    }

    /// <summary>
    /// Needed for testing.
    /// </summary>
    /// <param name="appName"></param>
    /// <param name="rootFolderPath"></param>
    /// <param name="config"></param>
    /// <param name="fileSystem"></param>
    /// <param name="dataProtector"></param>
    internal FileSystemAccessTokenStore(string appName, string? rootFolderPath, IConfig config, 
        IFileSystem fileSystem, IAccessTokenProtector? dataProtector)
    {
        ThrowHelper.ThrowIfNull(fileSystem, nameof(fileSystem));

        // An explicit root wins, then config.TokenPath, then LocalApplicationData. For example,
        // LocalApplicationData with app name "App" gives LocalApplicationData\App\authn.
        rootFolderPath ??= string.IsNullOrWhiteSpace(config.TokenPath) ?
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) : config.TokenPath;
        ThrowHelper.ThrowIfNullOrWhitespace(appName, nameof(appName));
        ThrowHelper.ThrowIfNullOrWhitespace(rootFolderPath, nameof(rootFolderPath));

        _tokenFolderPath = fileSystem.Combine(rootFolderPath, appName, SUBFOLDER);
        _filePath = fileSystem.Combine(_tokenFolderPath, _storedTokenFileName);

        _fileSystem = fileSystem;
        _dataProtector = dataProtector;
    }

    internal FileSystemAccessTokenStore(IConfig config, 
        IFileSystem fileSystem, IAccessTokenProtector? dataProtector)
    {
        ThrowHelper.ThrowIfNull(fileSystem, nameof(fileSystem));
        ThrowHelper.ThrowIfNullOrWhitespace(config.TokenPath, nameof(config.TokenPath));

        // Here TokenPath is used directly with no app-name level, giving {TokenPath}\authn.
        _tokenFolderPath = fileSystem.Combine(config.TokenPath!, SUBFOLDER);
        _filePath = fileSystem.Combine(_tokenFolderPath, _storedTokenFileName);

        _fileSystem = fileSystem;
        _dataProtector = dataProtector;
    }

    private void CreateTokenFolder()
    {
        _fileSystem.CreateDirectory(_tokenFolderPath);
    }

    /// <summary>
    /// Removes the token file when deleting token.
    /// </summary>
    private void DeleteTokenFile()
    {
        _fileSystem.Delete(_filePath);
        // The folder is removed only when nothing else is left in it.
        _fileSystem.DeleteDirectoryIfEmpty(_tokenFolderPath);
    }

    public Task<TokenResponse?> LoadAsync() => LoadAsync(CancellationToken.None);

    /// <summary>
    /// Loads the access token from file system. Note: expired tokens are returned too; they are handled when the token is accessed.
    /// </summary>
    /// <returns></returns>
    public async Task<TokenResponse?> LoadAsync(CancellationToken cancellationToken)
    {
        // Creating the folder on load keeps the later FileExists and write paths free of a
        // missing-directory case.
        _fileSystem.CreateDirectory(_tokenFolderPath);
        if (_fileSystem.FileExists(_filePath))
        {
            var serialized = await _fileSystem.ReadAllTextAsync(_filePath, cancellationToken).ConfigureAwait(false);
            // The file must have been written with the same protector setting. Protected text
            // cannot be read as raw JSON, and the reverse also fails.
            var loaded = JsonSerializer.Deserialize<TokenResponse>(_dataProtector?.Unprotect(serialized) ?? serialized);
            _token = loaded;
            return loaded;
        }
        return null;
    }

    public Task SaveAsync(TokenResponse tokenResponse) => SaveAsync(tokenResponse, CancellationToken.None);

    /// <summary>
    /// Persists the token to the token folder. The token is stored as JSON.
    /// If <paramref name="tokenResponse"/> is null, <see cref="DeleteTokenFile"/> is invoked.
    /// </summary>
    public Task SaveAsync(TokenResponse tokenResponse, CancellationToken cancellationToken)
    {
        CreateTokenFolder();
        // The cached token is updated before the write, so Token changes even if writing the file
        // fails.
        _token = tokenResponse;

        if (tokenResponse == null)
        {
            DeleteTokenFile();
            return Task.CompletedTask;
        }

        var serialized = JsonSerializer.Serialize(tokenResponse);
        var storable = _dataProtector?.Protect(serialized) ?? serialized;
        // Overwrites the whole file, so only the latest token is kept.
        return _fileSystem.WriteAllTextAsync(_filePath, storable, cancellationToken);
    }

    #region IDisposable Support

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                (_dataProtector as IDisposable)?.Dispose();
            }
            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
