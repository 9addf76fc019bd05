using System.Runtime.Intrinsics.X86;
using System.Security.Cryptography;
using System.Text;

namespace SultansGameAccessibility.Verification;

/// <summary>
/// Reads this machine's parts through managed APIs only, derives its fingerprint, and checks the
/// licence beside the plug-in DLL against the signing key. The licence file (license.key) holds
/// one base64 text: the RSA PKCS#1 v1.5 SHA-256 signature over the 32-byte fingerprint.
/// </summary>
public sealed class ManagedVerificationApi
{
    private const string LicenseFileName = "license.key";
    private const string DmiDirectory = "/sys/class/dmi/id";
    private readonly string _licensePath;

    /// <summary>
    /// Without a directory the licence is looked for beside the plug-in DLL. Any directory still
    /// needs a licence signed by the signing key's owner.
    /// </summary>
    public ManagedVerificationApi(string? pluginDirectory = null)
    {
        pluginDirectory ??= Path.GetDirectoryName(typeof(ManagedVerificationApi).Assembly.Location)
            ?? string.Empty;
        _licensePath = Path.Combine(pluginDirectory, LicenseFileName);
    }

    /// <summary>
    /// Returns true only when the licence signature verifies over this machine's fingerprint.
    /// Otherwise refusalCode says why, for the gate to log.
    /// </summary>
    internal bool VerifyLicense(Action<string> diagnostic, out string refusalCode)
    {
        if (!File.Exists(_licensePath))
        {
            refusalCode = "VERIFICATION_LICENSE_MISSING";
            return false;
        }

        byte[] signature;
        try
        {
            // FromBase64String skips line breaks and spaces, so a wrapped licence reads the same.
            signature = Convert.FromBase64String(File.ReadAllText(_licensePath));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or FormatException)
        {
            refusalCode = "VERIFICATION_LICENSE_UNREADABLE:" + exception.GetType().Name;
            return false;
        }

        byte[] fingerprint = ComputeFingerprint(ReadMachineParts(diagnostic));
        using RSA signingKey = RSA.Create();
        signingKey.ImportSubjectPublicKeyInfo(
            Convert.FromBase64String(VerificationPublicKeys.SigningSubjectPublicKeyInfo), out _);
        if (signingKey.VerifyData(fingerprint, signature, HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1))
        {
            refusalCode = string.Empty;
            return true;
        }

        refusalCode = "VERIFICATION_SIGNATURE_REFUSED";
        return false;
    }

    /// <summary>
    /// SHA-256 over the parts in this fixed order: CPU vendor, the seven feature words, signature,
    /// brand, UUID validity then its 16 bytes, system, board and chassis serials. Strings are
    /// UTF-8 with BinaryWriter's length prefix; numbers are little-endian.
    /// </summary>
    private static byte[] ComputeFingerprint(MachineParts parts)
    {
        using MemoryStream stream = new();
        using (BinaryWriter writer = new(stream, Encoding.UTF8, leaveOpen: true))
        {
            writer.Write(parts.CpuVendor);
            foreach (uint feature in parts.CpuFeatures)
                writer.Write(feature);
            writer.Write(parts.CpuSignature);
            writer.Write(parts.CpuBrand);
            writer.Write(parts.SystemUuidValid);
            writer.Write(parts.SystemUuid);
            writer.Write(parts.SystemSerial);
            writer.Write(parts.BoardSerial);
            writer.Write(parts.ChassisSerial);
        }

        return SHA256.HashData(stream.ToArray());
    }

    /// <summary>
    /// CPU values come from CPUID where the processor offers it, otherwise from /proc/cpuinfo;
    /// UUID and serials from the Linux DMI files. Whatever isn't offered stays empty.
    /// </summary>
    private static MachineParts ReadMachineParts(Action<string> diagnostic)
    {
        MachineParts parts = new();
        if (X86Base.IsSupported)
            ReadCpuId(parts);
        else
            ReadCpuInfo(parts, diagnostic);

        string uuid = ReadDmi("product_uuid", diagnostic).Replace("-", string.Empty);
        if (uuid.Length == parts.SystemUuid.Length * 2)
        {
            try
            {
                Convert.FromHexString(uuid).CopyTo(parts.SystemUuid, 0);
                parts.SystemUuidValid = true;
            }
            catch (FormatException exception)
            {
                diagnostic("VERIFICATION_PART_UNAVAILABLE:product_uuid:" + exception.GetType().Name);
            }
        }

        parts.SystemSerial = ReadDmi("product_serial", diagnostic);
        parts.BoardSerial = ReadDmi("board_serial", diagnostic);
        parts.ChassisSerial = ReadDmi("chassis_serial", diagnostic);
        return parts;
    }

    private static void ReadCpuId(MachineParts parts)
    {
        (int maxLeaf, int vendorB, int vendorC, int vendorD) = X86Base.CpuId(0, 0);
        parts.CpuVendor = RegisterText(vendorB, vendorD, vendorC);
        if (maxLeaf >= 1)
        {
            (int signature, _, int features1C, int features1D) = X86Base.CpuId(1, 0);
            parts.CpuSignature = (uint)signature;
            parts.CpuFeatures[0] = (uint)features1C;
            parts.CpuFeatures[1] = (uint)features1D;
        }

        if (maxLeaf >= 7)
        {
            (_, int features7B, int features7C, int features7D) = X86Base.CpuId(7, 0);
            parts.CpuFeatures[2] = (uint)features7B;
            parts.CpuFeatures[3] = (uint)features7C;
            parts.CpuFeatures[4] = (uint)features7D;
        }

        // 0x80000000 and above are the extended leaves: extended features, then the brand text.
        int maxExtendedLeaf = X86Base.CpuId(unchecked((int)0x80000000), 0).Eax;
        if ((uint)maxExtendedLeaf >= 0x80000001)
        {
            (_, _, int extendedC, int extendedD) = X86Base.CpuId(unchecked((int)0x80000001), 0);
            parts.CpuFeatures[5] = (uint)extendedC;
            parts.CpuFeatures[6] = (uint)extendedD;
        }

        if ((uint)maxExtendedLeaf >= 0x80000004)
        {
            StringBuilder brand = new();
            for (uint leaf = 0x80000002; leaf <= 0x80000004; leaf++)
            {
                (int a, int b, int c, int d) = X86Base.CpuId(unchecked((int)leaf), 0);
                brand.Append(RegisterText(a, b, c, d));
            }

            parts.CpuBrand = brand.ToString().Trim('\0', ' ');
        }
    }

    private static string RegisterText(params int[] registers)
    {
        byte[] bytes = new byte[registers.Length * sizeof(int)];
        for (int index = 0; index < registers.Length; index++)
            BitConverter.TryWriteBytes(bytes.AsSpan(index * sizeof(int)), registers[index]);
        return Encoding.ASCII.GetString(bytes);
    }

    /// <summary>
    /// Only the first processor's vendor and brand lines are read; other processors repeat them.
    /// </summary>
    private static void ReadCpuInfo(MachineParts parts, Action<string> diagnostic)
    {
        const string cpuInfoPath = "/proc/cpuinfo";
        if (!File.Exists(cpuInfoPath)) return;
        try
        {
            foreach (string line in File.ReadLines(cpuInfoPath))
            {
                int colon = line.IndexOf(':');
                if (colon < 0) continue;
                string key = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (key == "vendor_id" && parts.CpuVendor.Length == 0) parts.CpuVendor = value;
                else if (key == "model name" && parts.CpuBrand.Length == 0) parts.CpuBrand = value;
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            diagnostic("VERIFICATION_PART_UNAVAILABLE:cpuinfo:" + exception.GetType().Name);
        }
    }

    /// <summary>
    /// Serial and UUID files are often readable by root only; then the part stays empty.
    /// </summary>
    private static string ReadDmi(string name, Action<string> diagnostic)
    {
        string path = Path.Combine(DmiDirectory, name);
        if (!File.Exists(path)) return string.Empty;
        try
        {
            return File.ReadAllText(path).Trim();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            diagnostic("VERIFICATION_PART_UNAVAILABLE:" + name + ":" + exception.GetType().Name);
            return string.Empty;
        }
    }
}
