using System.Security.Cryptography;
using System.Text;
using Dorsavia.Core.DataProtection;
using Dorsavia.Core.System.IO;

namespace Dorsavia.Enterprise.Builder
{
    /// <summary>
    /// Gives a stable id of this machine: a SHA-256 hash of the machine id that the data
    /// protection keys are derived from.
    /// </summary>
    internal static class HardwareIdGenerator
    {
        internal static string Generate()
        {
            var machineId = MachineIdKeyProtector.GetMachineId(new FileSystem());
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machineId))).ToLowerInvariant();
        }
    }
}
