namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Represents a discovered model file candidate within the intake directory.
/// </summary>
public sealed record LocalModelIntakeCandidate
{
    /// <summary>
    /// Gets the file name of the candidate.
    /// </summary>
    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Gets the relative path of the candidate.
    /// </summary>
    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether the candidate is a directory.
    /// </summary>
    [Display(Name = "Is Directory")]
    public bool IsDirectory { get; init; }

    /// <summary>
    /// Gets the file extension of the candidate.
    /// </summary>
    [Display(Name = "Extension")]
    public string Extension { get; init; } = string.Empty;

    /// <summary>
    /// Gets the file size in bytes.
    /// </summary>
    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }

    /// <summary>
    /// Gets the SHA256 checksum of the file.
    /// </summary>
    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets the format classification of the candidate.
    /// </summary>
    [Display(Name = "Format")]
    public LocalModelArtifactFormat Format { get; init; }

    /// <summary>
    /// Gets the boundary decision for the candidate.
    /// </summary>
    [Display(Name = "Decision")]
    public LocalModelIntakeDecision Decision { get; init; } = LocalModelIntakeDecision.Blocked;

    /// <summary>
    /// Gets a value indicating whether activation is permitted.
    /// </summary>
    [Display(Name = "Activation Allowed")]
    public bool ActivationAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether runtime execution is permitted.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Gets the diagnostic findings associated with this candidate.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}

/// <summary>
/// Represents the evidence-only snapshot of the intake directory.
/// </summary>
public sealed record LocalModelIntakeSnapshot
{
    /// <summary>
    /// Gets the UTC timestamp when the snapshot was generated.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Gets the path to the intake directory.
    /// </summary>
    [Display(Name = "Intake Directory")]
    public string IntakeDirectory { get; init; } = string.Empty;

    /// <summary>
    /// Gets the deterministic boundary values.
    /// </summary>
    [Display(Name = "Boundary")]
    public LocalModelIntakeBoundary Boundary { get; init; } = new();

    /// <summary>
    /// Gets the discovered model file candidates.
    /// </summary>
    [Display(Name = "Candidates")]
    public IReadOnlyList<LocalModelIntakeCandidate> Candidates { get; init; } = [];

    /// <summary>
    /// Gets the count of candidates ready for verification.
    /// </summary>
    [Display(Name = "Ready For Verification Count")]
    public int ReadyForVerificationCount => Candidates.Count(candidate => candidate.Decision == LocalModelIntakeDecision.ReadyForVerification);

    /// <summary>
    /// Gets the count of blocked candidates.
    /// </summary>
    [Display(Name = "Blocked Count")]
    public int BlockedCount => Candidates.Count(candidate => candidate.Decision == LocalModelIntakeDecision.Blocked);

    /// <summary>
    /// Gets the count of candidates pending write.
    /// </summary>
    [Display(Name = "Pending Write Count")]
    public int PendingWriteCount => Candidates.Count(candidate => candidate.Decision == LocalModelIntakeDecision.PendingWrite);
}

/// <summary>
/// Represents a user-approved request to stage a local model file into the intake package area.
/// </summary>
public sealed record LocalModelFolderIntakeStageRequest
{
    /// <summary>
    /// Gets the path to the source folder.
    /// </summary>
    [Display(Name = "Source Folder Path")]
    public string SourceFolderPath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the name used for the intake package.
    /// </summary>
    [Display(Name = "Intake Package Name")]
    public string IntakePackageName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the artifact filename selected by the user.
    /// </summary>
    [Display(Name = "Artifact File Name")]
    public string ArtifactFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether the user approved staging the file.
    /// </summary>
    [Display(Name = "User Approved Stage")]
    public bool UserApprovedStage { get; init; }
}

/// <summary>
/// Represents a request to review a staged file.
/// </summary>
public sealed record LocalModelFolderIntakeReviewRequest
{
    /// <summary>
    /// Gets the path to the source folder.
    /// </summary>
    [Display(Name = "Source Folder Path")]
    public string SourceFolderPath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the name of the intake package.
    /// </summary>
    [Display(Name = "Intake Package Name")]
    public string IntakePackageName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the artifact filename of the staged file.
    /// </summary>
    [Display(Name = "Artifact File Name")]
    public string ArtifactFileName { get; init; } = string.Empty;
}
