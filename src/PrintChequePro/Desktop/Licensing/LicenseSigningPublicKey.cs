/*
 * Holds a public key as one Base64 SubjectPublicKeyInfo string constant, built from two literals
 * that the compiler joins at compile time.
 */
namespace PrintChequePro.Desktop.Licensing;

internal static class LicenseSigningPublicKey
{
    internal const string SubjectPublicKeyInfoBase64 =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEz7H4frcPDhICp9UfKy3+DhW7d8m+" +
        "E47baz10Wzz3yw/yo+3MdbT8ns5caYatl1icRgKoHQOMvRpuIcbk8VT0cA==";
}
