/*
 * Derives a per-machine identifier by hashing the Windows MachineGuid from the registry, or the
 * machine and domain names when it is missing, with SHA-256 into 64 lowercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace PrintChequePro.Desktop.Licensing;

public static class DeviceIdentity
{
    public static string GetMachineHash()
    {
        var machineGuid = Registry.GetValue(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography",
            "MachineGuid",
            null)?.ToString();

        // The distinct prefixes keep the two kinds of input from ever being the same text.
        var rawIdentity = string.IsNullOrWhiteSpace(machineGuid)
            ? $"fallback|{Environment.MachineName}|{Environment.UserDomainName}"
            : $"machine-guid|{machineGuid}";

        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(rawIdentity))).ToLowerInvariant();
    }
}
