using OSPlatform = global::System.Runtime.InteropServices.OSPlatform;
using OSRuntimeInformation = global::System.Runtime.InteropServices.RuntimeInformation;

namespace Dorsavia.Core.System.Runtime.InteropServices;

/// <summary>
/// Tells which operating system the process runs on.
/// </summary>
internal interface IRuntimeInformation
{
    bool IsWindows();
    bool IsMacOs();
    bool IsLinux();
}

/// <summary>
/// <see cref="IRuntimeInformation"/> of the running process.
/// </summary>
internal class DefaultRuntimeInformation : IRuntimeInformation
{
    public bool IsWindows() => OSRuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    public bool IsMacOs() => OSRuntimeInformation.IsOSPlatform(OSPlatform.OSX);
    public bool IsLinux() => OSRuntimeInformation.IsOSPlatform(OSPlatform.Linux);
}
