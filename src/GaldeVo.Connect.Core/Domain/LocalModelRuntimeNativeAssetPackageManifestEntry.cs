/*
 * Describes one entry in a native asset package listing and classifies it. Create normalizes the
 * entry name and hash, then sets a chain of flags where each depends on the one before it. First,
 * the path must be accepted. Next, it must sit under the expected native asset path. It then
 * counts either as a placeholder ".assets.txt" manifest or, if non-empty with a .dll, .so or
 * .dylib extension, as a generation binary candidate. FileName and
 * GenerationBinaryCandidateIdentity are computed from the stored values on each read.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimeNativeAssetPackageManifestEntry
{
    [Display(Name = "Full Name")]
    public string FullName { get; init; } = string.Empty;

    [Display(Name = "Length")]
    public long Length { get; init; }

    [Display(Name = "SHA-256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName => Path.GetFileName(FullName.Replace('\\', '/'));

    [Display(Name = "Entry Path Accepted")]
    public bool EntryPathAccepted { get; init; }

    [Display(Name = "Expected Native Asset Entry")]
    public bool ExpectedNativeAssetEntry { get; init; }

    [Display(Name = "Placeholder Asset Manifest")]
    public bool PlaceholderAssetManifest { get; init; }

    [Display(Name = "Generation Binary Candidate")]
    public bool GenerationBinaryCandidate { get; init; }

    [Display(Name = "Generation Binary Candidate Identity")]
    public string GenerationBinaryCandidateIdentity =>
        GenerationBinaryCandidate
            ? $"{FileName}:{Sha256}"
            : string.Empty;

    public static LocalModelRuntimeNativeAssetPackageManifestEntry Create(
        string fullName,
        long length,
        string sha256,
        string expectedNativeAssetPath)
    {
        var normalizedName = NormalizeEntryName(fullName);
        var normalizedExpectedPath = NormalizeEntryName(expectedNativeAssetPath);
        var entryPathAccepted = IsDisplaySafePackageEntry(normalizedName);
        // The match is a case-insensitive string prefix on the normalized names. A blank expected
        // path means no entry is expected.
        var expectedNativeAssetEntry = entryPathAccepted &&
                                       !string.IsNullOrWhiteSpace(normalizedExpectedPath) &&
                                       normalizedName.StartsWith(normalizedExpectedPath, StringComparison.OrdinalIgnoreCase);
        var extension = Path.GetExtension(normalizedName);
        // A zero or negative length rules out a candidate even when the extension matches.
        var generationBinaryCandidate = expectedNativeAssetEntry &&
                                        length > 0 &&
                                        (string.Equals(extension, ".dll", StringComparison.OrdinalIgnoreCase) ||
                                         string.Equals(extension, ".so", StringComparison.OrdinalIgnoreCase) ||
                                         string.Equals(extension, ".dylib", StringComparison.OrdinalIgnoreCase));

        return new LocalModelRuntimeNativeAssetPackageManifestEntry
        {
            FullName = normalizedName,
            Length = length,
            Sha256 = (sha256 ?? string.Empty).Trim().ToLowerInvariant(),
            EntryPathAccepted = entryPathAccepted,
            ExpectedNativeAssetEntry = expectedNativeAssetEntry,
            PlaceholderAssetManifest = expectedNativeAssetEntry &&
                                       normalizedName.EndsWith(".assets.txt", StringComparison.OrdinalIgnoreCase),
            GenerationBinaryCandidate = generationBinaryCandidate
        };
    }

    /// <summary>
    /// Null becomes empty, then the value is trimmed and backslashes become '/'. For example, "
    /// a\b.dll " gives "a/b.dll".
    /// </summary>
    private static string NormalizeEntryName(string? value)
        => (value ?? string.Empty).Trim().Replace('\\', '/');

    private static bool IsDisplaySafePackageEntry(string? value)
    {
        // Blank names are rejected, as are names rooted at '/', names containing "://", and names
        // with any control character.
        if (string.IsNullOrWhiteSpace(value) ||
            value.StartsWith("/", StringComparison.Ordinal) ||
            value.Contains("://", StringComparison.Ordinal) ||
            value.Any(char.IsControl))
        {
            return false;
        }

        // Empty segments are dropped, so "a//b.dll" still passes. Any "." or ".." segment rejects
        // the whole name.
        var segments = value.Split('/', StringSplitOptions.RemoveEmptyEntries);
        return segments.Length > 0 &&
               !segments.Any(segment => segment is "." or "..");
    }
}
