/*
 * Checks the evidence handed back from a model conversion before GaldeVo intake review and returns
 * an immutable record of the outcome. Validate normalizes each input, adds one finding per failed
 * rule, and folds in the nested sandbox receipt's findings. The record is accepted only when it
 * has no findings of its own and the receipt itself is accepted. Values that fail their checks are
 * stored empty rather than echoed back, and the activation and runtime flags stay false in any
 * record Validate builds.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record LocalModelConversionOutputHandoffEvidence : IEquatable<LocalModelConversionOutputHandoffEvidence>
{
    /// <summary>
    /// Every finding text begins with this prefix, so all messages group under the same heading.
    /// </summary>
    private const string RequiredFor = "Required For Converted Model Intake";

    /// <summary>
    /// Entries are lowercase because Validate compares them ordinally against a trimmed,
    /// lower-cased target format.
    /// </summary>
    private static readonly IReadOnlyList<string> TargetFormats = ["gguf", "onnx"];
    /// <summary>
    /// This is the default value of RequiredEvidence, a single static instance shared by every
    /// record. Validate never consults it when deciding acceptance.
    /// </summary>
    private static readonly IReadOnlyList<string> HandoffRequiredEvidence =
    [
        "Required For Converted Model Intake: source entry identity and source SHA-256 must bind the output to verified source evidence.",
        "Required For Converted Model Intake: sandbox receipt SHA-256 must identify the separate verified conversion environment.",
        "Required For Converted Model Intake: output artifact must be a single GGUF or ONNX file with SHA-256 and byte-count evidence.",
        "Required For Converted Model Intake: output license sidecar SHA-256 must travel with the converted artifact.",
        "Required For Converted Model Intake: output inventory sidecar SHA-256 must travel with revision and hardware-fit evidence.",
        "Required For Converted Model Intake: GaldeVo intake must commit a new immutable snapshot before activation or runtime."
    ];

    [Display(Name = "Source Entry ID")]
    public string SourceEntryId { get; init; } = string.Empty;

    [Display(Name = "Source SHA 256")]
    public string SourceSha256 { get; init; } = string.Empty;

    [Display(Name = "Target Format")]
    public string TargetFormat { get; init; } = string.Empty;

    /// <summary>
    /// Validate never sets this property, so returned records carry the same shared list as
    /// TargetFormats.
    /// </summary>
    [Display(Name = "Allowed Target Formats")]
    public IReadOnlyList<string> AllowedTargetFormats { get; init; } = TargetFormats;

    [Display(Name = "Output File Name")]
    public string OutputFileName { get; init; } = string.Empty;

    [Display(Name = "Output SHA 256")]
    public string OutputSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Validate clamps this to zero or more, so an input of -5 is stored as 0 while still producing
    /// a byte-count finding.
    /// </summary>
    [Display(Name = "Output Byte Count")]
    public long OutputByteCount { get; init; }

    [Display(Name = "License Sidecar File Name")]
    public string LicenseSidecarFileName { get; init; } = string.Empty;

    [Display(Name = "License Sidecar SHA 256")]
    public string LicenseSidecarSha256 { get; init; } = string.Empty;

    [Display(Name = "Inventory Sidecar File Name")]
    public string InventorySidecarFileName { get; init; } = string.Empty;

    [Display(Name = "Inventory Sidecar SHA 256")]
    public string InventorySidecarSha256 { get; init; } = string.Empty;

    [Display(Name = "Sandbox Receipt SHA 256")]
    public string SandboxReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Sandbox Receipt Evidence")]
    public LocalModelConversionSandboxReceiptEvidence SandboxReceiptEvidence { get; init; } = LocalModelConversionSandboxReceiptEvidence.Empty;

    [Display(Name = "Intake Review Allowed")]
    public bool IntakeReviewAllowed { get; init; }

    /// <summary>
    /// Validate never assigns this flag or the three below it, so they stay false in every record
    /// it returns, accepted or not.
    /// </summary>
    [Display(Name = "Activation Allowed")]
    public bool ActivationAllowed { get; init; }

    [Display(Name = "Conversion Execution Allowed")]
    public bool ConversionExecutionAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Direct Runtime Allowed")]
    public bool DirectRuntimeAllowed { get; init; }

    /// <summary>
    /// Validate sets both this and IntakeReviewAllowed from the same value.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Required Evidence")]
    public IReadOnlyList<string> RequiredEvidence { get; init; } = HandoffRequiredEvidence;

    /// <summary>
    /// On rejection the first entry is the rejection header. On acceptance the last entry is the
    /// acceptance notice, placed after the receipt's findings.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Builds the sandbox receipt from its hash alone and delegates, so any findings the receipt
    /// raises reach the result's Findings through the main overload.
    /// </summary>
    public static LocalModelConversionOutputHandoffEvidence Validate(
        string? sourceEntryId,
        string? sourceSha256,
        string? targetFormat,
        string? outputFileName,
        string? outputSha256,
        long outputByteCount,
        string? licenseSidecarFileName,
        string? licenseSidecarSha256,
        string? inventorySidecarFileName,
        string? inventorySidecarSha256,
        string? sandboxReceiptSha256)
    {
        // This overload passes every sandbox authority flag as false, so the nested receipt check
        // runs with no authority granted.
        return Validate(
            sourceEntryId,
            sourceSha256,
            targetFormat,
            outputFileName,
            outputSha256,
            outputByteCount,
            licenseSidecarFileName,
            licenseSidecarSha256,
            inventorySidecarFileName,
            inventorySidecarSha256,
            LocalModelConversionSandboxReceiptEvidence.Validate(
                sandboxReceiptSha256,
                galdeVoConversionExecutionAllowed: false,
                galdeVoRuntimeExecutionAllowed: false,
                providerApisAllowed: false,
                networkAccessAllowed: false,
                telemetryAllowed: false,
                commandExecutionAllowed: false,
                promptOrGeneratedTextPersistenceAllowed: false));
    }

    public static LocalModelConversionOutputHandoffEvidence Validate(
        string? sourceEntryId,
        string? sourceSha256,
        string? targetFormat,
        string? outputFileName,
        string? outputSha256,
        long outputByteCount,
        string? licenseSidecarFileName,
        string? licenseSidecarSha256,
        string? inventorySidecarFileName,
        string? inventorySidecarSha256,
        LocalModelConversionSandboxReceiptEvidence sandboxReceiptEvidence)
    {
        // The receipt is read unconditionally below, so null is refused before any other input is
        // checked.
        ArgumentNullException.ThrowIfNull(sandboxReceiptEvidence);

        var findings = new List<string>();
        // IsSafeLabel already rejects surrounding whitespace, so a padded id such as " a1 "
        // becomes empty and produces a finding instead of being trimmed into validity.
        var safeSourceEntryId = IsSafeLabel(sourceEntryId) ? sourceEntryId!.Trim() : string.Empty;
        var safeTargetFormat = NormalizeTargetFormat(targetFormat);
        // For example, " GGUF " normalizes to "gguf" and is allowed, while "bin" or null (which
        // becomes "") is not.
        var isTargetFormatAllowed = TargetFormats.Contains(safeTargetFormat, StringComparer.Ordinal);
        var safeOutputFileName = IsSafeFileName(outputFileName) ? outputFileName!.Trim() : string.Empty;
        var safeLicenseSidecarFileName = IsSafeFileName(licenseSidecarFileName) ? licenseSidecarFileName!.Trim() : string.Empty;
        var safeInventorySidecarFileName = IsSafeFileName(inventorySidecarFileName) ? inventorySidecarFileName!.Trim() : string.Empty;

        if (safeSourceEntryId.Length == 0)
        {
            findings.Add($"{RequiredFor}: source entry id must be a nonblank display-safe value.");
        }

        AddSha256Finding(findings, sourceSha256, "source artifact");

        if (!isTargetFormatAllowed)
        {
            findings.Add($"{RequiredFor}: target format must be GGUF or ONNX.");
        }

        // The extension is compared only for an accepted name. With target "gguf", "MODEL.GGUF"
        // passes because ".GGUF" equals ".gguf" ignoring case, while "model.onnx" fails.
        if (safeOutputFileName.Length == 0)
        {
            findings.Add($"{RequiredFor}: output artifact file name must be a single relative file name.");
        }
        else if (!string.Equals(Path.GetExtension(safeOutputFileName), "." + safeTargetFormat, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{RequiredFor}: output artifact extension must match the target format.");
        }

        AddSha256Finding(findings, outputSha256, "output artifact");

        // Zero is rejected along with negatives, so an empty output file cannot pass.
        if (outputByteCount <= 0)
        {
            findings.Add($"{RequiredFor}: output byte count must be greater than zero.");
        }

        // For an output named "model.gguf", the sidecars must be named "model.gguf.license.json"
        // and "model.gguf.inventory.json", compared ignoring case.
        AddSidecarFinding(findings, safeOutputFileName, safeLicenseSidecarFileName, ".license.json", "license sidecar");
        AddSha256Finding(findings, licenseSidecarSha256, "license sidecar");
        AddSidecarFinding(findings, safeOutputFileName, safeInventorySidecarFileName, ".inventory.json", "inventory sidecar");
        AddSha256Finding(findings, inventorySidecarSha256, "inventory sidecar");

        IReadOnlyList<string> sandboxFindings = sandboxReceiptEvidence.Findings;

        // A rejected receipt's findings are added before acceptance is computed, so they alone are
        // enough to reject the handoff.
        if (!sandboxReceiptEvidence.IsAccepted)
        {
            findings.AddRange(sandboxFindings);
        }

        // Acceptance is decided here, before an accepted receipt's findings are appended, so those
        // informational entries never block the handoff.
        var isAccepted = findings.Count == 0;

        if (isAccepted)
        {
            findings.AddRange(sandboxFindings);
            findings.Add($"{RequiredFor}: handoff accepted for intake review; activation and runtime remain blocked until GaldeVo commits a new immutable GGUF or ONNX snapshot.");
        }
        else
        {
            // The header goes to index 0 so it precedes every specific finding, including any
            // copied from the receipt.
            findings.Insert(0, $"{RequiredFor}: handoff rejected before intake review.");
        }

        // Each hash is stored lowercased only when IsSha256 accepts it, and otherwise left empty.
        // The sandbox hash comes from the receipt record, not from a raw input.
        return new LocalModelConversionOutputHandoffEvidence
        {
            SourceEntryId = safeSourceEntryId,
            SourceSha256 = LocalModelRuntimeEvidenceReceipt.IsSha256(sourceSha256) ? sourceSha256!.ToLowerInvariant() : string.Empty,
            TargetFormat = isTargetFormatAllowed ? safeTargetFormat : string.Empty,
            OutputFileName = safeOutputFileName,
            OutputSha256 = LocalModelRuntimeEvidenceReceipt.IsSha256(outputSha256) ? outputSha256!.ToLowerInvariant() : string.Empty,
            OutputByteCount = Math.Max(0, outputByteCount),
            LicenseSidecarFileName = safeLicenseSidecarFileName,
            LicenseSidecarSha256 = LocalModelRuntimeEvidenceReceipt.IsSha256(licenseSidecarSha256) ? licenseSidecarSha256!.ToLowerInvariant() : string.Empty,
            InventorySidecarFileName = safeInventorySidecarFileName,
            InventorySidecarSha256 = LocalModelRuntimeEvidenceReceipt.IsSha256(inventorySidecarSha256) ? inventorySidecarSha256!.ToLowerInvariant() : string.Empty,
            SandboxReceiptSha256 = sandboxReceiptEvidence.ReceiptSha256,
            SandboxReceiptEvidence = sandboxReceiptEvidence,
            IntakeReviewAllowed = isAccepted,
            IsAccepted = isAccepted,
            Findings = findings
        };
    }

    /// <summary>
    /// The checks stop at the first failure: a missing sidecar name, then a missing output name,
    /// then a name that is not the output name plus the suffix. Each sidecar therefore yields at
    /// most one finding.
    /// </summary>
    private static void AddSidecarFinding(
        ICollection<string> findings,
        string outputFileName,
        string sidecarFileName,
        string requiredSuffix,
        string sidecarLabel)
    {
        if (sidecarFileName.Length == 0)
        {
            findings.Add($"{RequiredFor}: {sidecarLabel} file name must be a single relative file name.");
            return;
        }

        // The expected sidecar name depends on the output name, so it cannot be compared while the
        // output name is empty.
        if (outputFileName.Length == 0)
        {
            findings.Add($"{RequiredFor}: {sidecarLabel} file name cannot be accepted before the output artifact file name is accepted.");
            return;
        }

        // Case-insensitive, so "Model.ONNX.inventory.json" matches the output name "model.onnx"
        // with suffix ".inventory.json".
        if (!string.Equals(sidecarFileName, outputFileName + requiredSuffix, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{RequiredFor}: {sidecarLabel} file name must equal the output artifact file name plus {requiredSuffix}.");
        }
    }

    /// <summary>
    /// The rule itself lives in LocalModelRuntimeEvidenceReceipt.IsSha256, so this helper and the
    /// stored values in Validate accept exactly the same inputs.
    /// </summary>
    private static void AddSha256Finding(ICollection<string> findings, string? value, string label)
    {
        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(value))
        {
            findings.Add($"{RequiredFor}: {label} SHA-256 must be a 64-character hex value.");
        }
    }

    /// <summary>
    /// Blank values, values with leading or trailing whitespace, "..", either slash and any control
    /// character are rejected. Trimming is never used to repair a value.
    /// </summary>
    private static bool IsSafeLabel(string? value)
        => !string.IsNullOrWhiteSpace(value) &&
           string.Equals(value, value.Trim(), StringComparison.Ordinal) &&
           !value.Contains("..", StringComparison.Ordinal) &&
           !value.Contains('\\', StringComparison.Ordinal) &&
           !value.Contains('/', StringComparison.Ordinal) &&
           value.All(character => !char.IsControl(character));

    /// <summary>
    /// Adds to the label rules a rooted-path check and the platform's invalid file-name characters,
    /// so only a single bare file name passes.
    /// </summary>
    private static bool IsSafeFileName(string? value)
        => IsSafeLabel(value) &&
           !Path.IsPathRooted(value!) &&
           !value!.Contains("..", StringComparison.Ordinal) &&
           !value.Contains('\\', StringComparison.Ordinal) &&
           !value.Contains('/', StringComparison.Ordinal) &&
           value.All(character => !Path.GetInvalidFileNameChars().Contains(character));

    /// <summary>
    /// Null becomes an empty string, which matches no entry in TargetFormats.
    /// </summary>
    private static string NormalizeTargetFormat(string? value)
        => (value ?? string.Empty).Trim().ToLowerInvariant();
}
