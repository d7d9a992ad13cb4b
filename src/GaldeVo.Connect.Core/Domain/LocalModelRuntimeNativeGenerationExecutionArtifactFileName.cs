using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Represents the package-scoped generation execution evidence file name consumed during proof receipt validation and its possible issues.
/// The reviewed convention is &lt;PackageId&gt;.&lt;PackageVersion&gt;.native-generation-execution-artifact.json.
/// </summary>
public sealed record LocalModelRuntimeNativeGenerationExecutionArtifactFileName
{
    /// <summary>
    /// Appended after "&lt;id&gt;.&lt;version&gt;", so package "Foo" at "1.2.0" expects
    /// "Foo.1.2.0.native-generation-execution-artifact.json".
    /// </summary>
    private const string Suffix = ".native-generation-execution-artifact.json";

    /// <summary>
    /// Gets a value indicating whether the declared file name matches the reviewed package-scoped convention.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public required bool IsAccepted { get; init; }

    /// <summary>
    /// Gets the reviewed package ID.
    /// </summary>
    [Display(Name = "Package ID")]
    public required string PackageId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the reviewed package version.
    /// </summary>
    [Display(Name = "Package Version")]
    public required string PackageVersion { get; init; } = string.Empty;

    /// <summary>
    /// Gets the expected package-scoped generation execution evidence file name.
    /// </summary>
    [Display(Name = "Expected File Name")]
    public required string ExpectedFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the declared generation execution evidence file name.
    /// </summary>
    [Display(Name = "File Name")]
    public required string FileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets contract findings for the declared file name.
    /// </summary>
    [Display(Name = "Findings")]
    public required IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Creates the expected reviewed package-scoped generation execution evidence file name.
    /// </summary>
    /// <param name="packageId">Runtime native helper package ID.</param>
    /// <param name="packageVersion">Runtime native helper package version.</param>
    /// <returns>The expected evidence file name, or empty when package identity is unavailable.</returns>
    public static string CreateExpectedFileName(string packageId, string packageVersion)
    {
        var normalizedPackageId = (packageId ?? string.Empty).Trim();
        var normalizedPackageVersion = (packageVersion ?? string.Empty).Trim();

        // Either part blank after trimming gives an empty string instead of a name with an empty
        // segment.
        return !string.IsNullOrWhiteSpace(normalizedPackageId) && !string.IsNullOrWhiteSpace(normalizedPackageVersion)
            ? normalizedPackageId + "." + normalizedPackageVersion + Suffix
            : string.Empty;
    }

    /// <summary>
    /// Reviews an already normalized declared generation execution evidence file name against the reviewed convention.
    /// </summary>
    /// <param name="expectedPackageId">Expected runtime native helper package ID.</param>
    /// <param name="expectedPackageVersion">Expected runtime native helper package version.</param>
    /// <param name="artifactFileName">Host-declared generation execution evidence file name.</param>
    /// <param name="findingPrefix">Prefix applied to generated findings.</param>
    /// <returns>Evidence file name review details for reuse by callers.</returns>
    public static LocalModelRuntimeNativeGenerationExecutionArtifactFileName ReviewDeclared(
        string expectedPackageId,
        string expectedPackageVersion,
        string artifactFileName,
        string findingPrefix = "Runtime native generation execution evidence")
    {
        var normalizedPackageId = (expectedPackageId ?? string.Empty).Trim();
        var normalizedPackageVersion = (expectedPackageVersion ?? string.Empty).Trim();
        // Trimming here means leading or trailing spaces in the declared name neither cause a
        // mismatch nor appear in FileName.
        var normalizedArtifactFileName = (artifactFileName ?? string.Empty).Trim();
        var expectedFileName = CreateExpectedFileName(normalizedPackageId, normalizedPackageVersion);
        var findings = new List<string>();

        // With identity missing the expected name is empty, and the display-safety check is what
        // rejects an empty declared name, so this finding is still needed to name the actual
        // cause.
        if (string.IsNullOrWhiteSpace(expectedFileName))
        {
            findings.Add(findingPrefix + ": package identity and version are required before generation execution artifact file name review.");
        }

        // This check runs independently of the match below, so an unsafe name that also mismatches
        // yields two findings, letting callers see both problems.
        if (!IsDisplaySafeJsonFileName(normalizedArtifactFileName))
        {
            findings.Add(findingPrefix + ": proof receipt generation execution evidence file name must be a display-safe JSON file name.");
        }

        // Ordinal comparison makes casing significant even though the display check accepts
        // ".JSON" in any case.
        if (!string.Equals(normalizedArtifactFileName, expectedFileName, StringComparison.Ordinal))
        {
            findings.Add(findingPrefix + ": proof receipt generation execution evidence file name must match the reviewed package identity.");
        }

        return new LocalModelRuntimeNativeGenerationExecutionArtifactFileName
        {
            IsAccepted = findings.Count == 0,
            PackageId = normalizedPackageId,
            PackageVersion = normalizedPackageVersion,
            ExpectedFileName = expectedFileName,
            FileName = normalizedArtifactFileName,
            Findings = findings,
        };
    }

    /// <summary>
    /// All conditions must hold; the whitespace test comes first so an empty value fails before any
    /// other check.
    /// </summary>
    private static bool IsDisplaySafeJsonFileName(string value)
    {
        // The "://" test is already covered by the single ':' test that follows; any colon, slash
        // or backslash rejects the name, which rules out drive letters, URIs and directory parts.
        return !string.IsNullOrWhiteSpace(value)
            && value.Length <= MaximumDisplaySafeValueLength
            && value.EndsWith(".json", StringComparison.OrdinalIgnoreCase)
            && !value.Contains("://", StringComparison.Ordinal)
            && !value.Contains(':', StringComparison.Ordinal)
            && !value.Contains('\\', StringComparison.Ordinal)
            && !value.Contains('/', StringComparison.Ordinal)
            && !value.Any(char.IsControl)
            && string.Equals(value, Path.GetFileName(value), StringComparison.Ordinal);
    }

    /// <summary>
    /// Limit in characters, inclusive: a 160-character name passes and 161 fails.
    /// </summary>
    private const int MaximumDisplaySafeValueLength = 160;
}
