namespace Dorsavia.Core.DataProtection;

/// <summary>
/// Protects data at rest; <see cref="Unprotect"/> reverses <see cref="Protect"/>.
/// </summary>
internal interface IDataProtector
{
    string Protect(string data);
    string Unprotect(string data);
}

/// <summary>
/// Protects stored access tokens.
/// </summary>
internal interface IAccessTokenProtector : IDataProtector
{
}

/// <summary>
/// Protects stored licence tokens.
/// </summary>
internal interface ILicenseTokenProtector : IDataProtector
{
}

/// <summary>
/// Protects the keys of other protectors.
/// </summary>
internal interface IKeyProtector
{
    string Protect(string data);
    string Unprotect(string data);
}
