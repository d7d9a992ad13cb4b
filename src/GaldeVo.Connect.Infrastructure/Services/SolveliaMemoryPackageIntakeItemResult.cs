/*
 * Records the result of taking one memory package candidate through intake. The result is either
 * an imported profile with no findings, or a blocked result. A blocked result's findings start
 * with a summary line, followed by the candidate's or the import's findings, each prefixed with
 * the package name. IsBlocked is simply the absence of an imported profile, so every result is
 * exactly one of imported or blocked.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed record SolveliaMemoryPackageIntakeItemResult(
    SolveliaMemoryPackageCandidate Candidate,
    SolveliaMemoryProfileEntry? ImportedProfile,
    IReadOnlyList<string> Findings)
{
    public string PackageName =>
        Candidate.Name;

    public bool IsImported =>
        ImportedProfile is not null;

    public bool IsBlocked =>
        !IsImported;

    public static SolveliaMemoryPackageIntakeItemResult BlockedBeforeImport(
        SolveliaMemoryPackageCandidate candidate)
    {
        var findings = CreateBlockedFindings(
            candidate,
            $"Intake package blocked before import: {candidate.Name}.",
            candidate.Findings);

        return new SolveliaMemoryPackageIntakeItemResult(
            candidate,
            ImportedProfile: null,
            findings);
    }

    public static SolveliaMemoryPackageIntakeItemResult FromImportResult(
        SolveliaMemoryPackageCandidate candidate,
        SolveliaMemoryPackageOperationResult importResult)
    {
        // Success alone is not enough: a successful outcome with a null Profile still falls
        // through to the blocked path, so IsImported is never true without a profile.
        if (importResult.Outcome == SolveliaMemoryPackageOutcome.Success &&
            importResult.Profile is not null)
        {
            return new SolveliaMemoryPackageIntakeItemResult(
                candidate,
                importResult.Profile,
                Array.Empty<string>());
        }

        var findings = CreateBlockedFindings(
            candidate,
            $"Intake package blocked during import: {candidate.Name}.",
            importResult.Findings);

        return new SolveliaMemoryPackageIntakeItemResult(
            candidate,
            ImportedProfile: null,
            findings);
    }

    /// <summary>
    /// For candidate "alpha" with source findings ["x"], this returns [summary, "alpha: x"]; with
    /// no source findings, it returns just the summary.
    /// </summary>
    private static IReadOnlyList<string> CreateBlockedFindings(
        SolveliaMemoryPackageCandidate candidate,
        string summary,
        IEnumerable<string> sourceFindings)
    {
        var findings = new List<string>
        {
            summary,
        };

        findings.AddRange(sourceFindings.Select(finding =>
            $"{candidate.Name}: {finding}"));

        return findings;
    }
}
