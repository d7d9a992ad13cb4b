/*
 * Turns a set of claims about what a local command boundary did, or was granted, into an evidence
 * record. The record is accepted only when none of those claims is present. Create cleans the
 * boundary label and passes each of the nine claim flags through AddFinding in a fixed order. It
 * also copies every flag into its matching Claimed property, so the raw input sits beside the
 * findings it produced. The Display attributes give each property a readable label for whatever
 * presents the record.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Only Create ties IsAccepted to Findings; an instance built with a plain object initializer keeps
/// whatever values it is given, with IsAccepted defaulting to false and Findings to empty.
/// </summary>
public sealed record LocalCommandDispatchBoundaryEvidence
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local Command Dispatch Boundary Evidence";

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Source Boundary")]
    public string SourceBoundary { get; init; } = string.Empty;

    [Display(Name = "Command Dispatch Claimed")]
    public bool CommandDispatchClaimed { get; init; }

    [Display(Name = "Raw Shell Text Persistence Claimed")]
    public bool RawShellTextPersistenceClaimed { get; init; }

    [Display(Name = "Plan Parameter Persistence Claimed")]
    public bool PlanParameterPersistenceClaimed { get; init; }

    [Display(Name = "Prompt Text Persistence Claimed")]
    public bool PromptTextPersistenceClaimed { get; init; }

    [Display(Name = "Generated Text Persistence Claimed")]
    public bool GeneratedTextPersistenceClaimed { get; init; }

    [Display(Name = "Public Site Command Dispatch Authority Claimed")]
    public bool PublicSiteCommandDispatchAuthorityClaimed { get; init; }

    [Display(Name = "Provider API Command Authority Claimed")]
    public bool ProviderApiCommandAuthorityClaimed { get; init; }

    [Display(Name = "Wiki Memory Command Authority Claimed")]
    public bool WikiMemoryCommandAuthorityClaimed { get; init; }

    [Display(Name = "SOLVELIA Command Authority Claimed")]
    public bool SolveliaCommandAuthorityClaimed { get; init; }

    /// <summary>
    /// Holds one sentence per true claim, in the order Create checks them; when built by Create it
    /// is empty exactly when IsAccepted is true.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Only sourceBoundary and commandDispatchExecuted must be supplied; the eight other claims
    /// default to false, so a caller names only the claims it asserts.
    /// </summary>
    public static LocalCommandDispatchBoundaryEvidence Create(
        string sourceBoundary,
        bool commandDispatchExecuted,
        bool rawShellTextPersisted = false,
        bool planParametersPersisted = false,
        bool promptTextPersisted = false,
        bool generatedTextPersisted = false,
        bool publicSiteCommandDispatchAllowed = false,
        bool providerApiAuthorityAllowed = false,
        bool wikiAuthorityGrantAllowed = false,
        bool solveliaAuthorityGrantAllowed = false)
    {
        // A null, empty or whitespace label becomes "local command boundary"; any other label is
        // trimmed. The same cleaned value goes into every finding and into SourceBoundary.
        var cleanSourceBoundary = string.IsNullOrWhiteSpace(sourceBoundary)
            ? "local command boundary"
            : sourceBoundary.Trim();
        var findings = new List<string>();

        // The order of these calls sets the order of Findings. For example, claims for raw shell
        // text and provider API authority produce two findings, raw shell text first, and
        // IsAccepted becomes false.
        AddFinding(commandDispatchExecuted, findings, cleanSourceBoundary, "claims command dispatch already executed.");
        AddFinding(rawShellTextPersisted, findings, cleanSourceBoundary, "claims raw shell text persistence.");
        AddFinding(planParametersPersisted, findings, cleanSourceBoundary, "claims plan parameter persistence.");
        AddFinding(promptTextPersisted, findings, cleanSourceBoundary, "claims prompt text persistence.");
        AddFinding(generatedTextPersisted, findings, cleanSourceBoundary, "claims generated text persistence.");
        AddFinding(publicSiteCommandDispatchAllowed, findings, cleanSourceBoundary, "claims public-site command dispatch authority.");
        AddFinding(providerApiAuthorityAllowed, findings, cleanSourceBoundary, "claims provider API command authority.");
        AddFinding(wikiAuthorityGrantAllowed, findings, cleanSourceBoundary, "claims wiki memory command authority.");
        AddFinding(solveliaAuthorityGrantAllowed, findings, cleanSourceBoundary, "claims .solvelia command authority.");

        // Acceptance depends solely on the finding count, so it is true only when all nine flags
        // were false.
        return new LocalCommandDispatchBoundaryEvidence
        {
            IsAccepted = findings.Count == 0,
            SourceBoundary = cleanSourceBoundary,
            CommandDispatchClaimed = commandDispatchExecuted,
            RawShellTextPersistenceClaimed = rawShellTextPersisted,
            PlanParameterPersistenceClaimed = planParametersPersisted,
            PromptTextPersistenceClaimed = promptTextPersisted,
            GeneratedTextPersistenceClaimed = generatedTextPersisted,
            PublicSiteCommandDispatchAuthorityClaimed = publicSiteCommandDispatchAllowed,
            ProviderApiCommandAuthorityClaimed = providerApiAuthorityAllowed,
            WikiMemoryCommandAuthorityClaimed = wikiAuthorityGrantAllowed,
            SolveliaCommandAuthorityClaimed = solveliaAuthorityGrantAllowed,
            Findings = findings
        };
    }

    /// <summary>
    /// Appends one message when the claim is present; a false claim leaves the list unchanged.
    /// </summary>
    private static void AddFinding(
        bool claimPresent,
        ICollection<string> findings,
        string sourceBoundary,
        string detail)
    {
        if (claimPresent)
        {
            // The boundary and detail are joined by a space, for example "Local command dispatch
            // boundary blocked: local command boundary claims plan parameter persistence."
            findings.Add($"Local command dispatch boundary blocked: {sourceBoundary} {detail}");
        }
    }
}
