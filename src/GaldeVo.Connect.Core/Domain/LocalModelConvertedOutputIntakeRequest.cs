using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Explicit UI/service request for staging one bounded ONNX Runtime conversion output through normal local model intake.
/// </summary>
public sealed record LocalModelConvertedOutputIntakeRequest
{
    /// <summary>
    /// Gets the manual source folder containing the converted ONNX artifact produced by the sandbox conversion handoff.
    /// </summary>
    [Display(Name = "Source Folder Path")]
    public string SourceFolderPath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the expected intake package folder selected by the conversion handoff target contract.
    /// </summary>
    [Display(Name = "Intake Package Name")]
    public string IntakePackageName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the expected converted artifact file name.
    /// </summary>
    [Display(Name = "Artifact File Name")]
    public string ArtifactFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the original source registry entry identity shown for audit.
    /// </summary>
    [Display(Name = "Source Entry ID")]
    public string SourceEntryId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the original source artifact SHA-256 shown for audit.
    /// </summary>
    [Display(Name = "Source SHA 256")]
    public string SourceSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets the sandbox conversion/evaluation receipt SHA-256.
    /// </summary>
    [Display(Name = "Sandbox Receipt SHA 256")]
    public string SandboxReceiptSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether the user approved staging into the app-owned intake folder only.
    /// </summary>
    [Display(Name = "User Approved Stage")]
    public bool UserApprovedStage { get; init; }
}
