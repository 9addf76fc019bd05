using System.Security.Cryptography;
using SultansGameAccessibility.Verification;
using Xunit;

namespace SultansGameAccessibility.Tests;

/// <summary>
/// Every licence a test can make leaves the gate locked: only the signing key's owner can sign one.
/// </summary>
public sealed class VerificationGateTests
{
    [Theory]
    [InlineData("none", "VERIFICATION_LICENSE_MISSING")]
    [InlineData("malformed", "VERIFICATION_LICENSE_UNREADABLE:FormatException")]
    [InlineData("foreign-key", "VERIFICATION_SIGNATURE_REFUSED")]
    public void TryUnlock_StaysLockedLogsWhyAndAnnouncesOnce(string licence, string expectedCode)
    {
        string directory = Directory.CreateTempSubdirectory("verification-gate-").FullName;
        try
        {
            string path = Path.Combine(directory, "license.key");
            if (licence == "malformed")
                File.WriteAllText(path, "not a licence!");
            else if (licence == "foreign-key")
                File.WriteAllText(path, SignedByOwnKey());

            List<string> log = [];
            int announcements = 0;
            VerificationGate gate = new(new ManagedVerificationApi(directory), log.Add);

            Assert.False(gate.TryUnlock(() => announcements++));
            Assert.Contains(expectedCode, log);
            Assert.Equal(1, announcements);
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }

    /// <summary>
    /// A well-formed licence: a 3072-bit RSA signature, the signing key's size, over a 32-byte
    /// value, from a key the test makes.
    /// </summary>
    private static string SignedByOwnKey()
    {
        using RSA key = RSA.Create(3072);
        byte[] signature = key.SignData(RandomNumberGenerator.GetBytes(32), HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1);
        return Convert.ToBase64String(signature, Base64FormattingOptions.InsertLineBreaks);
    }
}
