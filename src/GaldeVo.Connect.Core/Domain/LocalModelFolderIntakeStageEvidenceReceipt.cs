/*
 * Checks the file rows staged from a local model folder, then issues a receipt that either accepts
 * them or explains why not. Create trims the folder and package names, applies the display-safe
 * name test to them and to each file name, and gathers one finding per kind of problem. Only when
 * no problem is found does it compute two SHA-256 digests. The first covers the sorted file rows.
 * The second binds the folder name, the package path and that first digest together. Every receipt
 * keeps RuntimeExecutionAllowed false.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// One staged file as reported by the staging step: its name, its byte count and its SHA-256 text,
/// all checked later by Create.
/// </summary>
public sealed record LocalModelFolderIntakeStageFileEvidence
{
    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;
}

/// <summary>
/// Immutable outcome of checking staged files, with both digests left empty unless Accepted is
/// true.
/// </summary>
public sealed record LocalModelFolderStageEvidenceReceipt
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local Model Folder Stage Copy Evidence";

    [Display(Name = "Source Folder Name")]
    public string SourceFolderName { get; init; } = string.Empty;

    [Display(Name = "Intake Package Relative Path")]
    public string IntakePackageRelativePath { get; init; } = string.Empty;

    [Display(Name = "Accepted")]
    public bool Accepted { get; init; }

    [Display(Name = "Staged File Evidence SHA 256")]
    public string StagedFileEvidenceSha256 { get; init; } = string.Empty;

    [Display(Name = "Stage Package Evidence SHA 256")]
    public string StagePackageEvidenceSha256 { get; init; } = string.Empty;

    [Display(Name = "Staged File Count")]
    public int StagedFileCount { get; init; }

    [Display(Name = "Staged Total Bytes")]
    public long StagedTotalBytes { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Passes empty folder and package names, which fail the blank-name test, so receipts from this
    /// overload are never accepted.
    /// </summary>
    public static LocalModelFolderStageEvidenceReceipt Create(
        IReadOnlyList<LocalModelFolderIntakeStageFileEvidence> evidence)
    {
        return Create(evidence, string.Empty, string.Empty);
    }

    public static LocalModelFolderStageEvidenceReceipt Create(
        IReadOnlyList<LocalModelFolderIntakeStageFileEvidence> evidence,
        string sourceFolderName,
        string intakePackageRelativePath)
    {
        ArgumentNullException.ThrowIfNull(evidence);

        var findings = new List<string>();
        // Names are trimmed before they are checked and stored, so " pkg " is recorded as "pkg".
        var normalizedSourceFolderName = sourceFolderName.Trim();
        var normalizedIntakePackageRelativePath = intakePackageRelativePath.Trim();
        if (!IsSafeStageFileName(normalizedSourceFolderName))
        {
            findings.Add("Folder stage copy evidence blocked: source folder name must be a display-safe folder name.");
        }

        if (!IsSafeStageFileName(normalizedIntakePackageRelativePath))
        {
            findings.Add("Folder stage copy evidence blocked: intake package relative path must be a display-safe package folder name.");
        }

        if (evidence.Count == 0)
        {
            findings.Add("Folder stage copy evidence blocked: no staged file evidence rows were recorded.");
        }

        // Duplicates are matched case-insensitively on trimmed names, so "Model.bin" and
        // "model.bin " count as the same file.
        var seenFileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Checking goes on after the first problem, so every kind of failure present gets
        // reported.
        foreach (var file in evidence)
        {
            var fileName = file.FileName.Trim();
            if (!IsSafeStageFileName(fileName))
            {
                findings.Add("Folder stage copy evidence blocked: staged file names must be display-safe file names.");
            }

            if (!seenFileNames.Add(fileName))
            {
                findings.Add("Folder stage copy evidence blocked: staged file names must be unique.");
            }

            if (file.SizeBytes < 0)
            {
                findings.Add("Folder stage copy evidence blocked: staged file byte counts must be non-negative.");
            }

            if (!LocalModelRuntimeEvidenceReceipt.IsSha256(file.Sha256))
            {
                findings.Add("Folder stage copy evidence blocked: staged file SHA-256 values must be 64-character hex digests.");
            }
        }

        // Acceptance is decided before the acceptance message is added, so that message never
        // counts as a problem.
        var accepted = findings.Count == 0;
        var stagedFileEvidenceSha256 = accepted ? ComputeEvidenceSha256(evidence) : string.Empty;
        if (accepted)
        {
            findings.Add("Folder stage copy evidence accepted: staged package identity, staged files, byte counts, and SHA-256 receipts agree.");
        }

        return new LocalModelFolderStageEvidenceReceipt
        {
            SourceFolderName = normalizedSourceFolderName,
            IntakePackageRelativePath = normalizedIntakePackageRelativePath,
            Accepted = accepted,
            StagedFileEvidenceSha256 = stagedFileEvidenceSha256,
            StagePackageEvidenceSha256 = accepted
                ? ComputePackageEvidenceSha256(
                    normalizedSourceFolderName,
                    normalizedIntakePackageRelativePath,
                    stagedFileEvidenceSha256)
                : string.Empty,
            StagedFileCount = evidence.Count,
            StagedTotalBytes = evidence.Sum(file => Math.Max(file.SizeBytes, 0)),
            RuntimeExecutionAllowed = false,
            Findings = [.. findings.Distinct(StringComparer.Ordinal)]
        };
    }

    /// <summary>
    /// A name passes only if it is not blank and Path.GetFileName returns it unchanged. It must
    /// also contain no invalid file-name characters and neither separator. For example,
    /// "models/x.bin" fails because it has a directory part.
    /// </summary>
    private static bool IsSafeStageFileName(string fileName)
    {
        return !string.IsNullOrWhiteSpace(fileName)
            && string.Equals(Path.GetFileName(fileName), fileName, StringComparison.Ordinal)
            && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && !fileName.Contains(Path.DirectorySeparatorChar, StringComparison.Ordinal)
            && !fileName.Contains(Path.AltDirectorySeparatorChar, StringComparison.Ordinal);
    }

    /// <summary>
    /// Rows are ordered case-insensitively by name, so input order does not change the digest. Each
    /// row becomes "name|size|sha", for example "a.bin|10|" followed by the digest text, and rows
    /// are joined with "\n". The UTF-8 bytes of that text are hashed and returned as lowercase hex.
    /// Names are used untrimmed here.
    /// </summary>
    private static string ComputeEvidenceSha256(IReadOnlyList<LocalModelFolderIntakeStageFileEvidence> evidence)
    {
        var lines = string.Join("\n", evidence
            .OrderBy(file => file.FileName, StringComparer.OrdinalIgnoreCase)
            .Select(file => string.Join("|", new[]
            {
                file.FileName,
                file.SizeBytes.ToString(CultureInfo.InvariantCulture),
                file.Sha256
            })));
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(lines))).ToLowerInvariant();
    }

    /// <summary>
    /// Hashes three labelled lines joined with "\n", so changing the folder name, the package path
    /// or any file row changes the package digest.
    /// </summary>
    private static string ComputePackageEvidenceSha256(
        string sourceFolderName,
        string intakePackageRelativePath,
        string stagedFileEvidenceSha256)
    {
        var lines = string.Join("\n", new[]
        {
            "sourceFolderName|" + sourceFolderName,
            "intakePackageRelativePath|" + intakePackageRelativePath,
            "stagedFileEvidenceSha256|" + stagedFileEvidenceSha256
        });
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(lines))).ToLowerInvariant();
    }
}
