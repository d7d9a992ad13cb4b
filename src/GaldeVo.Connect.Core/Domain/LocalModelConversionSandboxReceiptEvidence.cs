/*
 * Checks the evidence of a raw framework conversion sandbox receipt. Validate takes a receipt hash
 * and seven authority flags, adds a finding for a hash that fails the IsSha256 check and one for
 * each flag that is true, and returns a record that is accepted only when no finding was added.
 * Every finding text starts with the shared RequiredFor label. Empty is built through Validate
 * with all flags false and an empty hash, so its acceptance and findings follow the same rules.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelConversionSandboxReceiptEvidence
{
    /// <summary>
    /// Prefix of every finding, so messages from this record can be traced to the sandbox receipt
    /// requirement.
    /// </summary>
    private const string RequiredFor =
        "Required For Raw Framework Conversion Sandbox Receipt";

    public static LocalModelConversionSandboxReceiptEvidence Empty { get; } =
        Validate(
            receiptSha256: string.Empty,
            galdeVoConversionExecutionAllowed: false,
            galdeVoRuntimeExecutionAllowed: false,
            providerApisAllowed: false,
            networkAccessAllowed: false,
            telemetryAllowed: false,
            commandExecutionAllowed: false,
            promptOrGeneratedTextPersistenceAllowed: false);

    [Display(Name = "Receipt SHA 256")]
    public string ReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "GaldeVo Conversion Execution Allowed")]
    public bool GaldeVoConversionExecutionAllowed { get; init; }

    [Display(Name = "GaldeVo Runtime Execution Allowed")]
    public bool GaldeVoRuntimeExecutionAllowed { get; init; }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }

    [Display(Name = "Telemetry Allowed")]
    public bool TelemetryAllowed { get; init; }

    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    [Display(Name = "Prompt Or Generated Text Persistence Allowed")]
    public bool PromptOrGeneratedTextPersistenceAllowed { get; init; }

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalModelConversionSandboxReceiptEvidence Validate(
        string receiptSha256,
        bool galdeVoConversionExecutionAllowed,
        bool galdeVoRuntimeExecutionAllowed,
        bool providerApisAllowed,
        bool networkAccessAllowed,
        bool telemetryAllowed,
        bool commandExecutionAllowed,
        bool promptOrGeneratedTextPersistenceAllowed)
    {
        // Problems are gathered first, and only their count later decides acceptance, so the order
        // of the checks affects only the order of the messages.
        var findings = new List<string>();
        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(receiptSha256))
        {
            findings.Add(
                $"{RequiredFor}: sandbox receipt SHA-256 must be a valid lowercase or uppercase SHA-256 value.");
        }

        // Each authority flag is checked on its own, so two true flags add two findings, one for
        // each, in the order of these calls.
        AddClosedAuthorityFinding(
            findings,
            galdeVoConversionExecutionAllowed,
            "GaldeVo conversion execution");
        AddClosedAuthorityFinding(
            findings,
            galdeVoRuntimeExecutionAllowed,
            "GaldeVo runtime execution");
        AddClosedAuthorityFinding(findings, providerApisAllowed, "provider APIs");
        AddClosedAuthorityFinding(findings, networkAccessAllowed, "network access");
        AddClosedAuthorityFinding(findings, telemetryAllowed, "telemetry");
        AddClosedAuthorityFinding(findings, commandExecutionAllowed, "command execution");
        AddClosedAuthorityFinding(
            findings,
            promptOrGeneratedTextPersistenceAllowed,
            "prompt or generated text persistence");

        // Acceptance means no problem was found, and an accepted record still gets one summary
        // finding, so Findings is never empty after Validate. On rejection the summary goes to
        // index 0, ahead of the specific problems; for example, a bad hash plus telemetry true
        // gives three findings: the summary, then the hash finding, then the telemetry finding.
        var isAccepted = findings.Count == 0;
        if (isAccepted)
        {
            findings.Add(
                $"{RequiredFor}: sandbox receipt accepted as identity evidence only; GaldeVo conversion, runtime, provider APIs, network, telemetry, command execution, and prompt/generated-text persistence remain closed.");
        }
        else
        {
            findings.Insert(
                0,
                $"{RequiredFor}: sandbox receipt rejected before converted-output intake review.");
        }

        // The hash is stored lowercased only when it passes the check, and as an empty string
        // otherwise. The flags are copied as given even when they caused rejection, so callers can
        // see what was requested.
        return new LocalModelConversionSandboxReceiptEvidence
        {
            ReceiptSha256 = LocalModelRuntimeEvidenceReceipt.IsSha256(receiptSha256)
                ? receiptSha256.ToLowerInvariant()
                : string.Empty,
            GaldeVoConversionExecutionAllowed = galdeVoConversionExecutionAllowed,
            GaldeVoRuntimeExecutionAllowed = galdeVoRuntimeExecutionAllowed,
            ProviderApisAllowed = providerApisAllowed,
            NetworkAccessAllowed = networkAccessAllowed,
            TelemetryAllowed = telemetryAllowed,
            CommandExecutionAllowed = commandExecutionAllowed,
            PromptOrGeneratedTextPersistenceAllowed = promptOrGeneratedTextPersistenceAllowed,
            IsAccepted = isAccepted,
            Findings = findings
        };
    }

    /// <summary>
    /// Adds a finding only when the authority is open; a closed (false) authority adds nothing.
    /// </summary>
    private static void AddClosedAuthorityFinding(
        ICollection<string> findings,
        bool allowed,
        string authority)
    {
        if (allowed)
        {
            findings.Add(
                $"{RequiredFor}: {authority} authority must remain closed for GaldeVo converted-output intake.");
        }
    }
}
