/*
 * Checks that the data protection facade persists its key under the given root folder and that the
 * symmetric protector refuses an unusable key file. Text protected by one facade must come back
 * unchanged through a second facade opened over the same folder. A key file with no content stops
 * construction with an error.
 */
using Dorsavia.Core.Config;
using Dorsavia.Core.DataProtection;
using Dorsavia.Core.System.IO;
using Dorsavia.Core.System.Runtime.InteropServices;

namespace Dorsavia.Tests.DataProtection;

public class DataProtectionTests
{
    private static string TempFolder() => Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public void FacadeEncryptsWithAMachineBoundKeyOnLinux()
    {
        var root = TempFolder();
        using var facade = new DataProtectionFacade(new DefaultRuntimeInformation(), new FileSystem(), new DorsaviaConfig(), root);

        var protectedText = facade.Protect("secret token");

        Assert.IsType<SymmetricEncryptionDataProtector>(facade.DataProtector);
        Assert.NotEqual("secret token", protectedText);
        // The second facade shares no state with the first except the root folder, so unprotecting
        // can only succeed if the key written there is read back.
        using var reopened = new DataProtectionFacade(new DefaultRuntimeInformation(), new FileSystem(), new DorsaviaConfig(), root);
        Assert.Equal("secret token", reopened.Unprotect(protectedText));
    }

    [Fact]
    public void EmptyKeyFileIsRefused()
    {
        var root = TempFolder();
        // Writing zero bytes under the protector's own key file name means the constructor meets
        // an existing key file that is empty.
        File.WriteAllText(Path.Combine(root, SymmetricEncryptionDataProtector.KeyFileName), "");

        var error = Assert.Throws<InvalidOperationException>(() => new SymmetricEncryptionDataProtector(root, new MachineIdKeyProtector(new FileSystem()), new FileSystem()));

        Assert.Contains("is empty or invalid", error.Message);
    }
}
