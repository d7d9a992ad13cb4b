/*
 * Validation helpers that append prefixed findings to a caller-owned collection instead of
 * throwing, so several checks can run and report together. Two path checks reject empty, URL-like,
 * fully qualified or parent-escaping relative paths; the portable one also bans backslashes,
 * colons and doubled slashes. A hash-format check and a UTF-8 SHA-256 helper cover digests, and
 * the last two methods forward SOLVELIA runtime-context checks.
 */
using System.Security.Cryptography;
using System.Text;

namespace GaldeVo.Connect.Core.Domain;

public static class LocalWorkerProtocolEvidenceRules
{
    public static void ValidateRequiredRelativePath(
        string relativePath,
        string label,
        string findingPrefix,
        ICollection<string> findings)
    {
        ArgumentNullException.ThrowIfNull(findings);

        // At most one finding is added per call, since an empty path never reaches the containment
        // test. Segments are split on the platform's separators, so "a/../b" trips the ".." check
        // while a segment such as "..x" passes.
        if (string.IsNullOrWhiteSpace(relativePath))
        {
            findings.Add($"{findingPrefix}: {label} relative path is required.");
        }
        else if (relativePath.Contains("://", StringComparison.Ordinal) ||
                 Path.IsPathFullyQualified(relativePath) ||
                 relativePath
                     .Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar], StringSplitOptions.RemoveEmptyEntries)
                     .Any(segment => string.Equals(segment, "..", StringComparison.Ordinal)))
        {
            findings.Add($"{findingPrefix}: {label} relative path must stay inside app-local storage.");
        }
    }

    public static void ValidateRequiredPortableRelativePath(
        string relativePath,
        string label,
        string findingPrefix,
        ICollection<string> findings)
    {
        ArgumentNullException.ThrowIfNull(findings);

        if (string.IsNullOrWhiteSpace(relativePath))
        {
            findings.Add($"{findingPrefix}: {label} relative path is required.");
        }
        else if (relativePath.Contains("://", StringComparison.Ordinal) ||
                 Path.IsPathFullyQualified(relativePath) ||
                 relativePath.Contains('\\') ||
                 relativePath.Contains(':') ||
                 relativePath.Contains("//", StringComparison.Ordinal) ||
                 relativePath
                     .Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar], StringSplitOptions.RemoveEmptyEntries)
                     .Any(segment => string.Equals(segment, "..", StringComparison.Ordinal)))
        {
            findings.Add($"{findingPrefix}: {label} relative path must stay inside app-local storage.");
        }
    }

    public static void ValidateSha256(
        string value,
        string label,
        string findingPrefix,
        ICollection<string> findings)
    {
        ArgumentNullException.ThrowIfNull(findings);

        // Hex digits of either case pass, so an uppercase 64-character digest is accepted, while a
        // 63-character value or one containing 'g' adds the finding.
        if (string.IsNullOrWhiteSpace(value) || value.Length != 64 || value.Any(character => !Uri.IsHexDigit(character)))
        {
            findings.Add($"{findingPrefix}: {label} SHA-256 must be a 64-character hash.");
        }
    }

    public static string ComputeSha256(string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        var hash = SHA256.HashData(bytes);
        // Convert.ToHexString yields uppercase, so the result is lowered to match the lowercase
        // form stored in accepted observed-file identities.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    /// <summary>
    /// Copies only acceptance and findings from the SOLVELIA context evidence into the shared rule
    /// shape.
    /// </summary>
    public static LocalWorkerProtocolRuleEvidence CreateSolveliaRuntimeContextEvidence(
        LocalChatSolveliaRuntimeContext context,
        bool protocolObjectPresent,
        string findingPrefix)
    {
        var evidence = LocalSolveliaRuntimeContextEvidence.Create(context, protocolObjectPresent, findingPrefix);
        return new LocalWorkerProtocolRuleEvidence(evidence.IsAccepted, evidence.Findings);
    }

    public static bool SolveliaRuntimeContextGrantsAuthority(LocalChatSolveliaRuntimeContext context)
    {
        return LocalSolveliaRuntimeContextEvidence.GrantsAuthority(context);
    }
}
