/*
 * Checks a manifest file's SHA-256 text and wraps the result as evidence. A valid value is kept
 * and flagged when every digit is zero. An invalid one yields an empty value and one finding built
 * by the caller's callback.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaManifestFileHashEvidence(
    bool IsValid,
    string Value,
    bool IsZeroHash,
    IReadOnlyList<string> Findings)
{
    public static SolveliaManifestFileHashEvidence Create(string? sha256, Func<string> invalidFinding)
    {
        var value = sha256 ?? string.Empty;
        // Null becomes empty and fails the 64-character test. Uppercase hex is rejected rather
        // than lowercased. The callback runs only on this failure path.
        if (!IsLowercaseSha256(value))
        {
            return new SolveliaManifestFileHashEvidence(
                IsValid: false,
                Value: string.Empty,
                IsZeroHash: false,
                Findings: [invalidFinding()]);
        }

        return new SolveliaManifestFileHashEvidence(
            IsValid: true,
            Value: value,
            IsZeroHash: IsAllZeroHash(value),
            Findings: Array.Empty<string>());
    }

    private static bool IsLowercaseSha256(string value)
        => value.Length == 64 && value.All(IsLowercaseHexDigit);

    private static bool IsLowercaseHexDigit(char character)
        => character is >= '0' and <= '9' or >= 'a' and <= 'f';

    private static bool IsAllZeroHash(string value)
        => value.Length == 64 && value.All(character => character == '0');
}
