/*
 * Immutable init-only records describing a local desktop workspace, the result of validating an
 * endpoint manifest, and a desktop release channel entry. The Display attributes give each
 * property a readable label for anything that reads data annotations. There is no behaviour here
 * beyond defaults and the value equality that records provide.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record UsefulNowPersonalWorkspace
{
    [Display(Name = "Workspace Label")]
    public string WorkspaceLabel { get; init; } = "personal-local-workspace";

    [Display(Name = "Config Folder")]
    public string ConfigFolder { get; init; } = @"%LOCALAPPDATA%\GaldeVo\Connect";

    [Display(Name = "Manifest Folder")]
    public string ManifestFolder { get; init; } = @"%LOCALAPPDATA%\GaldeVo\Connect\manifests";

    [Display(Name = "Evidence Folder")]
    public string EvidenceFolder { get; init; } = @"%LOCALAPPDATA%\GaldeVo\Connect\evidence";

    [Display(Name = "Microsoft Store Approval Required For Local Use")]
    public bool MicrosoftStoreApprovalRequiredForLocalUse { get; init; }

    [Display(Name = "Protocol Handler Optional")]
    public bool ProtocolHandlerOptional { get; init; } = true;

    [Display(Name = "Manual Fallback Flow")]
    public IReadOnlyList<string> ManualFallbackFlow { get; init; } =
    [
        "Copy endpoint manifest JSON into the app-local manifest folder.",
        "Validate the manifest locally without uploading it.",
        "Run local readiness review from the desktop app.",
        "Export a redacted evidence packet with SHA-256 hashes."
    ];
}

public sealed record UsefulNowManifestValidationResult
{
    [Display(Name = "Valid")]
    public bool Valid { get; init; }

    [Display(Name = "Errors")]
    public IReadOnlyList<string> Errors { get; init; } = [];

    [Display(Name = "Warnings")]
    public IReadOnlyList<string> Warnings { get; init; } = [];

    [Display(Name = "Redaction Hits")]
    public IReadOnlyList<string> RedactionHits { get; init; } = [];

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Public Site Upload Or Probe Performed")]
    public bool PublicSiteUploadOrProbePerformed { get; init; }

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } =
    [
        "This validation result is not runtime safety certification.",
        "This validation result is not credential validation or human approval.",
        "This validation result is not proof of model training, AGI, consciousness, sentience, or biological equivalence."
    ];
}

public sealed record UsefulNowDesktopReleaseChannel
{
    [Display(Name = "Channel")]
    public string Channel { get; init; } = string.Empty;

    [Display(Name = "Artifact Path")]
    public string? ArtifactPath { get; init; }

    [Display(Name = "SHA 256")]
    public string? Sha256 { get; init; }

    [Display(Name = "Approval Required")]
    public bool ApprovalRequired { get; init; }

    [Display(Name = "Notes")]
    public string Notes { get; init; } = string.Empty;
}
