using System.IO;
using System.Reflection;

namespace Cyvelio.Licensing.CyvelioJwt;

/// <summary>
/// Reads the bundled public key (cyvelio-public.pem) embedded as an assembly resource.
/// </summary>
internal static class EmbeddedPublicKey
{
    // Logical resource name: project root namespace + folder path + file name.
    private const string ResourceName = "RenneMex.Licensing.CyvelioJwt.cyvelio-public.pem";

    public static string LoadPem()
    {
        // The resource name starts with RenneMex, not this file's namespace. Renaming the folder
        // or file changes it and makes this throw.
        using var stream = typeof(EmbeddedPublicKey).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException(
                $"Embedded resource '{ResourceName}' not found — build configuration broken");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
