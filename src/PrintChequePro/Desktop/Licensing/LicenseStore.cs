/*
 * Keeps the activation JSON in a local application data file, encrypted with Windows DPAPI for the
 * current user. Save and Read use the same entropy, built from the machine hash, so the file only
 * decrypts for the same Windows user on a machine that yields the same hash.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PrintChequePro.Desktop.Licensing;

public sealed class LicenseStore
{
    private readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "PrintChequePro",
        "activation.bin");

    /// <summary>
    /// Recomputed on each access, so the registry is read again for every Save and Read.
    /// </summary>
    private static byte[] Entropy =>
        Encoding.UTF8.GetBytes($"PrintChequePro|device-activation|{DeviceIdentity.GetMachineHash()}|v1");

    public void Save(string activationJson)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        var secret = ProtectedData.Protect(
            Encoding.UTF8.GetBytes(activationJson),
            Entropy,
            DataProtectionScope.CurrentUser);

        File.WriteAllBytes(_path, secret);
    }

    public string? Read()
    {
        // Null means nothing has been saved; a file that does not decrypt makes Unprotect throw.
        if (!File.Exists(_path))
        {
            return null;
        }

        var secret = ProtectedData.Unprotect(
            File.ReadAllBytes(_path),
            Entropy,
            DataProtectionScope.CurrentUser);

        return Encoding.UTF8.GetString(secret);
    }
}
