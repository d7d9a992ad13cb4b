/*
 * Turns a converted-output stage-process result into one status sentence for display. Create reads
 * the result's converted target and its acceptance, renders each of the three findings lists
 * through LocalModelFolderReviewDisplayProjection.CreateFindingsText, and joins the flags, paths,
 * hashes and findings into a single string. Text values pass through FormatDisplayValue, which
 * replaces blank values and any value containing "://" with "missing".
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// UI-ready display text for a converted-output stage-process handoff result.
/// </summary>
public sealed record LocalModelConvertedOutputStageProcessDisplayProjection
{
    /// <summary>
    /// Gets or initializes the display-ready status text.
    /// </summary>
    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// Creates display-ready text from an accepted or blocked stage-process result.
    /// </summary>
    public static LocalModelConvertedOutputStageProcessDisplayProjection Create(
        LocalModelConvertedOutputStageProcessResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        var target = result.ConvertedArtifactTarget;
        var targetAcceptance = result.ConvertedArtifactAcceptance;
        var targetFindings = LocalModelFolderReviewDisplayProjection.CreateFindingsText(
            target.Findings);
        var acceptanceFindings = LocalModelFolderReviewDisplayProjection.CreateFindingsText(
            targetAcceptance.Findings);
        var resultFindings = LocalModelFolderReviewDisplayProjection.CreateFindingsText(
            result.Findings);

        // The leading word follows IntakeProcessAccepted alone, not StageStarted or target
        // validity. Null Disposition or RegistryStatus prints "missing". TrimEnd drops the
        // trailing space left when the last findings text is empty.
        return new LocalModelConvertedOutputStageProcessDisplayProjection
        {
            StatusText =
                $"{(result.IntakeProcessAccepted ? "Accepted" : "Blocked")}: stage started {result.StageStarted}, process started {result.ProcessStarted}, " +
                $"target {FormatDisplayValue(target.IntakeRelativePath)}, target format {FormatDisplayValue(target.TargetFormat)}, " +
                $"target sha256 {FormatDisplayValue(target.OutputSha256)}, target valid {target.IsValid}, " +
                $"target accepted {targetAcceptance.Accepted}, disposition {targetAcceptance.Disposition?.ToString() ?? "missing"}, registry status {targetAcceptance.RegistryStatus?.ToString() ?? "missing"}, " +
                $"entry {FormatDisplayValue(targetAcceptance.EntryId)}, accepted sha256 {FormatDisplayValue(targetAcceptance.Sha256)}, intake process accepted {result.IntakeProcessAccepted}, " +
                $"runtime allowed {result.RuntimeExecutionAllowed}. Target findings: {targetFindings} Acceptance findings: {acceptanceFindings} {resultFindings}".TrimEnd()
        };
    }

    private static string FormatDisplayValue(string value)
    {
        var trimmed = value.Trim();

        return trimmed.Length == 0 ||
               trimmed.Contains("://", StringComparison.OrdinalIgnoreCase)
            ? "missing"
            : trimmed;
    }
}
