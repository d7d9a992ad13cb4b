/*
 * Holds the settings and records for a local file context workspace, with no logic of their own.
 * The boundary record fixes relative folder paths, permission flags, a byte cap and extension
 * lists, all set through init-only properties. The candidate record carries the verdict on one
 * file under evaluation. The entry record describes a file once it is registered. Display
 * attributes give each property a readable label.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Defaults lean restrictive: UserApprovalRequired is the only flag initialised to true, and every
/// other bool has no initializer, so it starts false.
/// </summary>
public sealed record LocalFileWorkspaceBoundary
{
    [Display(Name = "Inbox Relative Path")]
    public string InboxRelativePath { get; init; } = @"Files\Inbox";

    [Display(Name = "Context Store Relative Path")]
    public string ContextStoreRelativePath { get; init; } = @"Files\Context\sha256";

    [Display(Name = "Registry Relative Path")]
    public string RegistryRelativePath { get; init; } = @"Files\Registry\local-file-context-registry.json";

    [Display(Name = "User Approval Required")]
    public bool UserApprovalRequired { get; init; } = true;

    [Display(Name = "Arbitrary Filesystem Read Allowed")]
    public bool ArbitraryFilesystemReadAllowed { get; init; }

    [Display(Name = "Public Website Upload Allowed")]
    public bool PublicWebsiteUploadAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    [Display(Name = "Telemetry Enabled By Default")]
    public bool TelemetryEnabledByDefault { get; init; }

    [Display(Name = "Maximum Context File Bytes")]
    public long MaximumContextFileBytes { get; init; } = 1_048_576;

    [Display(Name = "Supported Context Extensions")]
    public IReadOnlyList<string> SupportedContextExtensions { get; init; } =
        [".md", ".txt", ".json", ".uai", ".yaml", ".yml", ".csv"];

    [Display(Name = "Blocked File Extensions")]
    public IReadOnlyList<string> BlockedFileExtensions { get; init; } =
        [".exe", ".dll", ".ps1", ".bat", ".cmd", ".sh", ".py", ".ipynb", ".zip", ".tar", ".gz", ".7z", ".gguf", ".onnx", ".safetensors"];

    [Display(Name = "No Upload Statement")]
    public string NoUploadStatement { get; init; } =
        "Files are registered from the app-local inbox only; they are not uploaded to vendor-website.example, not sent to provider APIs, not executed, and not used to dispatch commands.";
}

/// <summary>
/// Decision starts as Blocked and RegistrationAllowed starts false, so a candidate whose verdict is
/// never set reads as rejected.
/// </summary>
public sealed record LocalFileWorkspaceCandidate
{
    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    [Display(Name = "Extension")]
    public string Extension { get; init; } = string.Empty;

    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Decision")]
    public LocalFileWorkspaceDecision Decision { get; init; } = LocalFileWorkspaceDecision.Blocked;

    [Display(Name = "Registration Allowed")]
    public bool RegistrationAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Defaults to an empty list, so it is not null unless a caller sets it to null.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}

/// <summary>
/// SourceRelativePath and StoredRelativePath are kept separate, so the inbox location and the
/// stored copy's location can differ.
/// </summary>
public sealed record LocalFileContextEntry
{
    [Display(Name = "Entry ID")]
    public string EntryId { get; init; } = string.Empty;

    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Source Relative Path")]
    public string SourceRelativePath { get; init; } = string.Empty;

    [Display(Name = "Stored Relative Path")]
    public string StoredRelativePath { get; init; } = string.Empty;

    [Display(Name = "Extension")]
    public string Extension { get; init; } = string.Empty;

    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>
    /// Has no initializer, so it holds the enum's zero value until it is set.
    /// </summary>
    [Display(Name = "Status")]
    public LocalFileContextStatus Status { get; init; }

    [Display(Name = "User Approved")]
    public bool UserApproved { get; init; }

    [Display(Name = "Registered UTC")]
    public DateTimeOffset RegisteredUtc { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
