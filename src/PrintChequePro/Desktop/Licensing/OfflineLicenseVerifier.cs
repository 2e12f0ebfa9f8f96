using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrintChequePro.Desktop.Licensing;

public sealed record LicensePayload(
    [property: JsonPropertyName("deviceId")] string DeviceId,
    [property: JsonPropertyName("edition")] string Edition,
    [property: JsonPropertyName("issuedAt")] DateTimeOffset IssuedAt);

public sealed class OfflineLicenseVerifier
{
    private sealed record SignedLicense(
        [property: JsonPropertyName("payload")] string Payload,
        [property: JsonPropertyName("signature")] string Signature);

    /// <summary>
    /// The signature is the 64-byte IEEE P1363 form (r followed by s) of an ECDSA P-256 SHA-256
    /// signature over the payload's UTF-8 bytes. A bad signature or another device's licence throws
    /// CryptographicException; text that is not a signed licence throws as it fails to parse.
    /// </summary>
    public LicensePayload Verify(string licenseText, string deviceId)
    {
        var license = JsonSerializer.Deserialize<SignedLicense>(licenseText)
            ?? throw new CryptographicException("The license key is empty.");
        var payloadBytes = Convert.FromBase64String(license.Payload);
        var signature = Convert.FromBase64String(license.Signature);

        using var publicKey = ECDsa.Create();
        publicKey.ImportSubjectPublicKeyInfo(Convert.FromBase64String(LicenseSigningPublicKey.SubjectPublicKeyInfoBase64), out _);
        if (!publicKey.VerifyData(payloadBytes, signature, HashAlgorithmName.SHA256))
        {
            throw new CryptographicException("The license key signature is not valid.");
        }

        var payload = JsonSerializer.Deserialize<LicensePayload>(payloadBytes)
            ?? throw new CryptographicException("The license key has no payload.");
        if (!string.Equals(payload.DeviceId, deviceId, StringComparison.OrdinalIgnoreCase))
        {
            throw new CryptographicException("The license key was issued for another device.");
        }

        return payload;
    }
}
