/*
 * Mutable holder for machine identity values: CPU vendor, signature and brand, a fixed seven-word
 * feature array, a 16-byte system UUID with a validity flag, and system, board and chassis
 * serials.
 */
namespace SultansGameAccessibility.Verification;

internal sealed class MachineParts
{
    internal string CpuVendor { get; set; } = string.Empty;
    internal uint[] CpuFeatures { get; } = new uint[7];
    internal uint CpuSignature { get; set; }
    internal string CpuBrand { get; set; } = string.Empty;
    internal byte[] SystemUuid { get; } = new byte[16];
    internal bool SystemUuidValid { get; set; }
    internal string SystemSerial { get; set; } = string.Empty;
    internal string BoardSerial { get; set; } = string.Empty;
    internal string ChassisSerial { get; set; } = string.Empty;
}
