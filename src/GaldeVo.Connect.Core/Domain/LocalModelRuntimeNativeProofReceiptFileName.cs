using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Represents the package-scoped accepted proof receipt evidence file name and its possible issues.
/// The reviewed convention is &lt;PackageId&gt;.&lt;PackageVersion&gt;.native-generation-execution-evidence.json.
/// </summary>
public sealed record LocalModelRuntimeNativeProofReceiptFileName
{
    /// <summary>
    /// Appended after "&lt;id&gt;.&lt;version&gt;", so package "Foo" at "1.2.0" expects
    /// "Foo.1.2.0.native-generation-execution-evidence.json".
    /// </summary>
    private const string Suffix = ".native-generation-execution-evidence.json";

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
    /// Gets the expected accepted proof receipt evidence file name.
    /// </summary>
    [Display(Name = "Expected File Name")]
    public required string ExpectedFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the declared accepted proof receipt evidence file name.
    /// </summary>
    [Display(Name = "File Name")]
    public required string FileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets contract findings for the declared file name.
    /// </summary>
    [Display(Name = "Findings")]
    public required IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Creates the expected package-scoped proof receipt evidence file name.
    /// </summary>
    /// <param name="packageId">Runtime native helper package ID.</param>
    /// <param name="packageVersion">Runtime native helper package version.</param>
    /// <returns>The expected proof receipt evidence file name, or empty when required identity is unavailable.</returns>
    public static string CreateExpectedFileName(string packageId, string packageVersion)
    {
        // Null and padded inputs are treated alike, so " Foo " and "Foo" yield the same expected
        // name.
        var normalizedPackageId = (packageId ?? string.Empty).Trim();
        var normalizedPackageVersion = (packageVersion ?? string.Empty).Trim();

        // Either part blank after trimming gives an empty string rather than a partial name such
        // as "Foo..native-generation-execution-evidence.json".
        return !string.IsNullOrWhiteSpace(normalizedPackageId) && !string.IsNullOrWhiteSpace(normalizedPackageVersion)
            ? normalizedPackageId + "." + normalizedPackageVersion + Suffix
            : string.Empty;
    }

    /// <summary>
    /// Reviews an already normalized declared proof receipt evidence file name against the expected package-scoped convention.
    /// </summary>
    /// <param name="expectedPackageId">Expected runtime native helper package ID.</param>
    /// <param name="expectedPackageVersion">Expected runtime native helper package version.</param>
    /// <param name="proofReceiptFileName">Host-declared accepted proof receipt evidence file name.</param>
    /// <param name="findingPrefix">Prefix applied to generated findings.</param>
    /// <returns>Proof receipt file name review details for reuse by callers.</returns>
    public static LocalModelRuntimeNativeProofReceiptFileName ReviewDeclared(
        string expectedPackageId,
        string expectedPackageVersion,
        string proofReceiptFileName,
        string findingPrefix = "Runtime native generation contract")
    {
        var normalizedPackageId = (expectedPackageId ?? string.Empty).Trim();
        var normalizedPackageVersion = (expectedPackageVersion ?? string.Empty).Trim();
        // A null declared name becomes empty, so it can never equal a non-empty expected name and
        // always fails the match below.
        var normalizedProofReceiptFileName = (proofReceiptFileName ?? string.Empty).Trim();
        var expectedFileName = CreateExpectedFileName(normalizedPackageId, normalizedPackageVersion);
        var findings = new List<string>();

        // When identity is missing the expected name is empty; an empty declared name would then
        // pass the equality check, so this finding keeps such a review from being accepted.
        if (string.IsNullOrWhiteSpace(expectedFileName))
        {
            findings.Add(findingPrefix + ": package identity and version are required before proof receipt file name review.");
        }

        // Ordinal comparison makes casing significant: "foo.1.0..." does not match "Foo.1.0...".
        if (!string.Equals(normalizedProofReceiptFileName, expectedFileName, StringComparison.Ordinal))
        {
            findings.Add(findingPrefix + ": proof receipt file name must match the package identity and version.");
        }

        // Acceptance means no findings were added; both checks run, so a failing review can report
        // two findings at once.
        return new LocalModelRuntimeNativeProofReceiptFileName
        {
            IsAccepted = findings.Count == 0,
            PackageId = normalizedPackageId,
            PackageVersion = normalizedPackageVersion,
            ExpectedFileName = expectedFileName,
            FileName = normalizedProofReceiptFileName,
            Findings = findings,
        };
    }
}
