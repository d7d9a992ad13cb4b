/*
 * Decides whether the local approval checkbox must be ticked before a captured wizard export is
 * imported or intake packages are processed. Each check builds on
 * HasCapturedPackageReadyForApproval. So with no export captured, no ready flag or a blank staged
 * name, neither check asks for approval.
 */
using System;

namespace GaldeVo.Connect.Core.Domain;

public readonly record struct SolveliaWizardImportApprovalGate(
    string StagedExportFileName,
    bool ExportCaptured,
    bool ReadyForImportApproval,
    bool ApprovalChecked)
{
    public const string ImportApprovalRequiredMessage =
        "Check local wizard import approval before importing the captured package.";

    public const string IntakeApprovalRequiredMessage =
        "Check local wizard import approval before processing intake packages.";

    public bool HasCapturedPackageReadyForApproval =>
        ExportCaptured &&
        ReadyForImportApproval &&
        !string.IsNullOrWhiteSpace(StagedExportFileName);

    /// <summary>
    /// The name match ignores case, so "Export.ZIP" matches "export.zip". A null candidate never
    /// matches, because the staged name must not be blank.
    /// </summary>
    public bool MatchesCandidate(string? candidateName) =>
        HasCapturedPackageReadyForApproval &&
        string.Equals(StagedExportFileName, candidateName, StringComparison.OrdinalIgnoreCase);

    public bool RequiresApprovalForCandidate(string? candidateName) =>
        MatchesCandidate(candidateName) &&
        !ApprovalChecked;

    /// <summary>
    /// Unlike the candidate check, this does not look at any file name. Once a ready package is
    /// staged, intake is blocked until approval is checked.
    /// </summary>
    public bool RequiresApprovalForProcessIntake() =>
        HasCapturedPackageReadyForApproval &&
        !ApprovalChecked;
}
