/*
 * Builds a staged-intake target from conversion handoff facts, then later checks an intake
 * processing result against that target. Create normalizes the package path, file name, target
 * format and SHA-256. It records a finding for each one that fails, stores rejected values as
 * empty, and sets IsValid only when no finding was recorded. Evaluate needs a valid target, the
 * current run's ledger record and a ledger candidate whose path matches IntakeRelativePath. It
 * then checks the candidate's kind, disposition, hash, registry snapshot and format, and returns
 * an acceptance record that is either blocked early or carries every finding.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Binds converted model evidence to the staged intake artifact it names.
/// </summary>
public sealed record LocalModelConvertedOutputIntakeTarget
{
    /// <summary>
    /// Prefix placed in front of every finding message from both Create and Evaluate, so each
    /// message names the rule it belongs to.
    /// </summary>
    private const string RequiredFor = "Required For Converted Model Intake Target Binding";

    /// <summary>
    /// Evaluate accepts a matched candidate only if its disposition is in this list; any other
    /// disposition adds a finding.
    /// </summary>
    private static readonly IReadOnlyList<LocalModelIntakeDispositionKind> AcceptedDispositions =
    [
        LocalModelIntakeDispositionKind.Stored,
        LocalModelIntakeDispositionKind.AlreadyStored
    ];

    /// <summary>
    /// Gets the relative path under the configured intake folder where the converted model must be staged.
    /// </summary>
    [Display(Name = "Intake Package Relative Path")]
    public string IntakePackageRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the expected converted artifact file name.
    /// </summary>
    [Display(Name = "Output File Name")]
    public string OutputFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the expected SHA-256 of the converted artifact.
    /// </summary>
    [Display(Name = "Output SHA 256")]
    public string OutputSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets the expected target format for the converted artifact.
    /// </summary>
    [Display(Name = "Target Format")]
    public string TargetFormat { get; init; } = string.Empty;

    /// <summary>
    /// Gets the safe intake-relative artifact path to inspect after processing.
    /// </summary>
    [Display(Name = "Intake Relative Path")]
    public string IntakeRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether the target contract itself is valid.
    /// </summary>
    [Display(Name = "Is Valid")]
    public bool IsValid { get; init; }

    /// <summary>
    /// Gets safety findings from target contract validation.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Creates a staged-intake target contract from bounded conversion handoff facts.
    /// </summary>
    public static LocalModelConvertedOutputIntakeTarget Create(
        string intakePackageRelativePath,
        string outputFileName,
        string outputSha256,
        string targetFormat)
    {
        var findings = new List<string>();
        var normalizedPackagePath = NormalizeRelativePath(intakePackageRelativePath);
        var normalizedOutputFileName = NormalizeFileName(outputFileName);
        // Trimmed and lowercased, so " ONNX " becomes "onnx"; a null format becomes empty and
        // later fails the format check.
        var normalizedTargetFormat = (targetFormat ?? string.Empty).Trim().ToLowerInvariant();
        // A valid hash is kept in lowercase and an invalid one is stored as empty; Evaluate
        // compares hashes ignoring case anyway.
        var normalizedOutputSha256 = LocalModelRuntimeEvidenceReceipt.IsSha256(outputSha256)
            ? outputSha256.ToLowerInvariant()
            : string.Empty;

        if (normalizedPackagePath.Length == 0)
        {
            findings.Add(
                $"{RequiredFor}: staged intake package path must be a display-safe relative path.");
        }

        if (normalizedOutputFileName.Length == 0)
        {
            findings.Add(
                $"{RequiredFor}: converted output file name must be a single display-safe file name.");
        }

        // Tests the raw argument; this agrees with whether normalizedOutputSha256 came out empty.
        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(outputSha256))
        {
            findings.Add(
                $"{RequiredFor}: converted output SHA-256 must be a 64-character hex value.");
        }

        var targetArtifactFormat = TargetFormatToArtifactFormat(normalizedTargetFormat);
        // TargetFormatToArtifactFormat yields Unknown for anything except gguf or onnx, for
        // example "safetensors", which fails here.
        if (targetArtifactFormat is not LocalModelArtifactFormat.Gguf and not LocalModelArtifactFormat.Onnx)
        {
            findings.Add(
                $"{RequiredFor}: converted output target format must be GGUF or ONNX.");
        }

        // Built only when both parts survived normalization; "pkg/sub" plus "model.onnx" becomes
        // pkg/sub/model.onnx joined with the platform separator, which NormalizeForComparison
        // folds to forward slashes later.
        var intakeRelativePath = normalizedPackagePath.Length == 0 || normalizedOutputFileName.Length == 0
            ? string.Empty
            : Path.Combine(normalizedPackagePath, normalizedOutputFileName);

        // An invalid target is still returned with its findings, so Evaluate can report them
        // through Blocked.
        return new LocalModelConvertedOutputIntakeTarget
        {
            IntakePackageRelativePath = normalizedPackagePath,
            OutputFileName = normalizedOutputFileName,
            OutputSha256 = normalizedOutputSha256,
            TargetFormat = targetArtifactFormat is LocalModelArtifactFormat.Gguf or LocalModelArtifactFormat.Onnx
                ? normalizedTargetFormat
                : string.Empty,
            IntakeRelativePath = intakeRelativePath,
            IsValid = findings.Count == 0,
            Findings = findings
        };
    }

    /// <summary>
    /// Evaluates an intake processing result against this exact converted-output target.
    /// </summary>
    public LocalModelConvertedOutputIntakeTargetAcceptance Evaluate(LocalModelIntakeProcessResult process)
    {
        ArgumentNullException.ThrowIfNull(process);

        // An invalid target returns its creation findings at once, without looking at the ledger.
        if (!IsValid)
        {
            return LocalModelConvertedOutputIntakeTargetAcceptance.Blocked(
                IntakeRelativePath,
                Findings);
        }

        // Only the current run's ledger record is consulted; if there is none, the result is
        // blocked.
        var ledgerRecord = process.GetCurrentRunLedgerRecord();
        if (ledgerRecord is null)
        {
            return LocalModelConvertedOutputIntakeTargetAcceptance.Blocked(
                IntakeRelativePath,
                [$"{RequiredFor}: intake processing ledger record was missing."]);
        }

        // Paths are compared after turning backslashes into forward slashes, trimming outer
        // slashes and ignoring case, so "PKG\model.onnx" matches "/pkg/model.onnx/"; the first
        // match is taken.
        var candidate = ledgerRecord.Candidates.FirstOrDefault(item =>
            string.Equals(
                NormalizeForComparison(item.RelativePath),
                NormalizeForComparison(IntakeRelativePath),
                StringComparison.OrdinalIgnoreCase));
        if (candidate is null)
        {
            return LocalModelConvertedOutputIntakeTargetAcceptance.Blocked(
                IntakeRelativePath,
                [$"{RequiredFor}: staged converted output artifact was not found in the intake processing ledger."]);
        }

        // From here every check runs and adds to one list, so a single result can report several
        // failures together.
        var findings = new List<string>();
        if (candidate.IsDirectory)
        {
            findings.Add(
                $"{RequiredFor}: staged converted output target must be a file candidate.");
        }

        if (!AcceptedDispositions.Contains(candidate.Disposition))
        {
            findings.Add(
                $"{RequiredFor}: staged converted output target must have Stored or AlreadyStored disposition.");
        }

        if (!string.Equals(candidate.Sha256, OutputSha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add(
                $"{RequiredFor}: staged converted output target SHA-256 must match handoff evidence.");
        }

        // A missing registry status produces the same finding as a snapshot that
        // HasVerifiedStoredSnapshot rejects.
        if (candidate.RegistryStatus is not { } registryStatus ||
            !LocalModelRegistryStatusRules.HasVerifiedStoredSnapshot(registryStatus))
        {
            findings.Add(
                $"{RequiredFor}: staged converted output target must bind to a verified stored registry snapshot.");
        }

        // Create stored TargetFormat as "gguf" or "onnx", so this maps it back to the enum the
        // candidate uses.
        if (candidate.Format != TargetFormatToArtifactFormat(TargetFormat))
        {
            findings.Add(
                $"{RequiredFor}: staged converted output target format must match handoff evidence.");
        }

        // On success the list gets one confirmation message, so an accepted result never has empty
        // Findings.
        var accepted = findings.Count == 0;
        if (accepted)
        {
            findings.Add(
                $"{RequiredFor}: exact staged converted output target was accepted by normal local model intake.");
        }

        // Disposition, registry status, entry ID and hash are copied from the candidate even when
        // it is rejected, so the caller sees what intake actually recorded.
        return new LocalModelConvertedOutputIntakeTargetAcceptance
        {
            Accepted = accepted,
            IntakeRelativePath = IntakeRelativePath,
            Disposition = candidate.Disposition,
            RegistryStatus = candidate.RegistryStatus,
            EntryId = candidate.EntryId,
            Sha256 = candidate.Sha256,
            Findings = findings
        };
    }

    /// <summary>
    /// Rejects blank, rooted and any value containing "..", even inside a name such as "a..b". It
    /// then splits on both separators, drops empty parts, trims the rest and rejoins them with the
    /// platform separator, so "models//pkg/" becomes models plus pkg; an empty return means the
    /// path was rejected.
    /// </summary>
    private static string NormalizeRelativePath(string value)
    {
        if (string.IsNullOrWhiteSpace(value) ||
            Path.IsPathRooted(value) ||
            value.Contains("..", StringComparison.Ordinal))
        {
            return string.Empty;
        }

        var segments = value
            .Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Single "." segments are also refused, and every segment must pass IsSafePathSegment.
        if (segments.Length == 0 || segments.Any(segment => segment is "." or ".." || !IsSafePathSegment(segment)))
        {
            return string.Empty;
        }

        return Path.Combine(segments);
    }

    /// <summary>
    /// Unlike the package path, a file name is not trimmed: " model.onnx" is rejected outright, as
    /// is any separator, control character or character that is invalid in file names.
    /// </summary>
    private static string NormalizeFileName(string value)
    {
        if (string.IsNullOrWhiteSpace(value) ||
            !string.Equals(value, value.Trim(), StringComparison.Ordinal) ||
            Path.IsPathRooted(value) ||
            value.Contains("..", StringComparison.Ordinal) ||
            value.Contains('\\', StringComparison.Ordinal) ||
            value.Contains('/', StringComparison.Ordinal) ||
            value.Any(char.IsControl) ||
            value.Any(character => Path.GetInvalidFileNameChars().Contains(character)))
        {
            return string.Empty;
        }

        return value;
    }

    /// <summary>
    /// Depends on Path.GetInvalidFileNameChars, so the characters refused differ by operating
    /// system.
    /// </summary>
    private static bool IsSafePathSegment(string value) =>
        !string.IsNullOrWhiteSpace(value) &&
        value.All(character => !char.IsControl(character)) &&
        value.All(character => !Path.GetInvalidFileNameChars().Contains(character));

    /// <summary>
    /// Used only for ledger matching; the stored paths keep their platform separators.
    /// </summary>
    private static string NormalizeForComparison(string value) =>
        (value ?? string.Empty).Replace('\\', '/').Trim('/');

    /// <summary>
    /// Ignores case and surrounding whitespace; any other value maps to Unknown, which Create
    /// treats as invalid.
    /// </summary>
    private static LocalModelArtifactFormat TargetFormatToArtifactFormat(string targetFormat) =>
        (targetFormat ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "gguf" => LocalModelArtifactFormat.Gguf,
            "onnx" => LocalModelArtifactFormat.Onnx,
            _ => LocalModelArtifactFormat.Unknown
        };
}
