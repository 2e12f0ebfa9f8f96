/*
 * Checks that the offline verifier refuses a licence signed by any key other than its embedded
 * public key, and text that is not a signed licence at all.
 */
using System.Security.Cryptography;
using System.Text.Json;
using PrintChequePro.Desktop.Licensing;

namespace PrintChequePro.Desktop.Tests;

public sealed class OfflineLicenseVerifierTests
{
    private const string DeviceId = "3f2a9c1e5b7d4a6f8e0c2b4d6f8a0c1e3b5d7f9a1c3e5b7d9f1a3c5e7b9d1f3a";

    [Fact]
    public void Verify_RefusesALicenceSignedWithAnotherKey()
    {
        using var otherKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // The payload names the right device and SignData gives the expected signature form, so
        // only the foreign key can cause the refusal.
        var payload = JsonSerializer.SerializeToUtf8Bytes(new { deviceId = DeviceId, edition = "Pro", issuedAt = DateTimeOffset.UtcNow });
        var license = JsonSerializer.Serialize(new
        {
            payload = Convert.ToBase64String(payload),
            signature = Convert.ToBase64String(otherKey.SignData(payload, HashAlgorithmName.SHA256))
        });

        Assert.Throws<CryptographicException>(() => new OfflineLicenseVerifier().Verify(license, DeviceId));
    }

    [Theory]
    [InlineData("PRO-1234-5678")]
    [InlineData("{}")]
    public void Verify_RefusesTextThatIsNotALicence(string text)
    {
        // ThrowsAny is used because the two inputs fail at different steps with different
        // exception types.
        Assert.ThrowsAny<Exception>(() => new OfflineLicenseVerifier().Verify(text, DeviceId));
    }
}
