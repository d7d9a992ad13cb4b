/*
 * Holds, as inline defaults, the settings and inventories for .solvelia memory packages: storage
 * folders on disk, package format values, required file paths grouped by scope, manifest field and
 * value lists, size limits and capability flags. The single record has no methods. Every value is
 * an init-only property whose default comes from its initializer, and callers can replace any
 * value with an object initializer or a with-expression. Several lists restate paths, statuses or
 * field names held in other lists, and nothing links them at run time, so a renamed path or name
 * must be edited in every list that holds it. Storage folders use backslash separators. Paths
 * inside a package use forward slashes and, apart from the root files, begin with .uai/.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Record equality compares each property with its default comparer, which for these list
/// properties compares references, not contents. A with-expression makes a shallow copy, so the
/// copy and the original share the same list objects until one of them is given a new list. Being
/// sealed, it cannot be derived from.
/// </summary>
public sealed record SolveliaMemoryPackageBoundary
{
    /// <summary>
    /// The Display name is only a label, and the path used is the initializer text. In C#, "\\" is
    /// one backslash, so this is a Windows-style relative path, unlike the forward-slash paths used
    /// inside packages further down.
    /// </summary>
    [Display(Name = "Intake Relative Path")]
    public string IntakeRelativePath { get; init; } = "Memories\\Intake";

    /// <summary>
    /// Sits beside Intake under the same Memories folder, and the two differ only in their last
    /// segment. Like every storage path here, it has no trailing separator.
    /// </summary>
    [Display(Name = "Profiles Relative Path")]
    public string ProfilesRelativePath { get; init; } = "Memories\\Profiles";

    /// <summary>
    /// Nested two levels below Memories, through Packages and then Imported, which is one level
    /// deeper than Intake or Profiles.
    /// </summary>
    [Display(Name = "Imported Packages Relative Path")]
    public string ImportedPackagesRelativePath { get; init; } = "Memories\\Packages\\Imported";

    /// <summary>
    /// Sits under GaldeVo rather than under Memories, unlike the other storage folders.
    /// </summary>
    [Display(Name = "Long Term Wiki Documents Relative Path")]
    public string LongTermWikiRelativePath { get; init; } = "GaldeVo\\Wikis";

    /// <summary>
    /// A storage folder on disk, separate from the .uai/exports/ folder inside a package. That
    /// package folder holds the manifest and graph exports listed in PackageFileRequirements.
    /// </summary>
    [Display(Name = "Exports Relative Path")]
    public string ExportsRelativePath { get; init; } = "Memories\\Exports";

    /// <summary>
    /// Another folder directly under Memories, written without a trailing separator like its
    /// neighbours.
    /// </summary>
    [Display(Name = "Snapshots Relative Path")]
    public string SnapshotsRelativePath { get; init; } = "Memories\\Snapshots";

    /// <summary>
    /// The label reads Load Sessions, but the folder segment is just Sessions, and any path built
    /// from this property uses the folder text, not the label.
    /// </summary>
    [Display(Name = "Load Sessions Relative Path")]
    public string LoadSessionsRelativePath { get; init; } = "Memories\\Sessions";

    /// <summary>
    /// A free-text label kept as a plain string. It matches none of the scope, status or media-type
    /// values listed below, and no other property here refers to it.
    /// </summary>
    [Display(Name = "Long Term Wiki Profile")]
    public string LongTermWikiProfile { get; init; } = "LLMWikis Profile C file-native agent-ready wiki";

    /// <summary>
    /// Ten wiki-relative paths with forward slashes and no .uai/ prefix. They are not package
    /// paths, so the RequiredRoot prefix rule does not describe them. Of these names, only
    /// AGENTS.md is also in AcceptedRootFiles, while README.md and the nested raw/, wiki/ and
    /// exports/ entries are not. All ten end in .md, an extension that both extension lists accept.
    /// </summary>
    [Display(Name = "Long Term Wiki Required Paths")]
    public IReadOnlyList<string> LongTermWikiRequiredPaths { get; init; } =
    [
        "README.md",
        "AGENTS.md",
        "TRUST_MODEL.md",
        "SOURCE_POLICY.md",
        "raw/README.md",
        "wiki/index.md",
        "wiki/log.md",
        "wiki/topics/README.md",
        "wiki/sources/README.md",
        "exports/README.md"
    ];

    /// <summary>
    /// Unlike its neighbours, this names a single file, .json extension included, rather than a
    /// folder. The Registry folder that contains it is named by no other path in this record.
    /// </summary>
    [Display(Name = "Registry Relative Path")]
    public string RegistryRelativePath { get; init; } = "Memories\\Registry\\solvelia-profile-registry.json";

    /// <summary>
    /// Keeps the leading dot, the same form as the entries of AllowedPackageFileExtensions, yet it
    /// is not one of them. That list covers files inside a package, while this value names the
    /// package file itself.
    /// </summary>
    [Display(Name = "Canonical Package Extension")]
    public string CanonicalPackageExtension { get; init; } = ".solvelia";

    /// <summary>
    /// One string with the version after the slash. As text, "solvelia.package/1" and
    /// "solvelia.package/1.0" are different values.
    /// </summary>
    [Display(Name = "Required Package Format")]
    public string RequiredPackageFormat { get; init; } = "solvelia.package/1";

    /// <summary>
    /// Kept as text, not as a parsed version, so "1.0" and "1" are different strings.
    /// RequiredManifestFields lists solveliaVersion as its first name.
    /// </summary>
    [Display(Name = "Required SOLVELIA Version")]
    public string RequiredSolveliaVersion { get; init; } = "1.0";

    /// <summary>
    /// Spans three dot-separated parts. Path.GetExtension on "x.wiki.docs.zip" returns only ".zip",
    /// so this suffix can be recognised only by comparing the end of the name, not through that
    /// call.
    /// </summary>
    [Display(Name = "Canonical Wiki Docs Backup Suffix")]
    public string CanonicalWikiDocsBackupSuffix { get; init; } = ".wiki.docs.zip";

    /// <summary>
    /// Includes the trailing slash. Every package path in this record that is not a root file
    /// begins with exactly this text. A prefix check against it accepts ".uai/x" but not a sibling
    /// such as ".solvelia/x", which the four characters without the slash would also match.
    /// </summary>
    [Display(Name = "Required Root")]
    public string RequiredRoot { get; init; } = ".uai/";

    /// <summary>
    /// Same path as the last entry of RequiredForAllGaldeVoDesktopPackageFiles and as the
    /// persona entry in PackageFileRequirements. Change all three together.
    /// </summary>
    [Display(Name = "Required Persona File Path")]
    public string RequiredPersonaFilePath { get; init; } = ".uai/persona.uai";

    /// <summary>
    /// Identical, character for character, to the first entry of AllowedManifestRequiredStatuses
    /// and to the RequiredStatus of the persona entry in PackageFileRequirements. Changing one of
    /// the three leaves the others out of step.
    /// </summary>
    [Display(Name = "Required Persona Status")]
    public string RequiredPersonaStatus { get; init; } = "Required For All GaldeVo Desktop Packages";

    /// <summary>
    /// Nine paths, with the manifest first and the persona last. In PackageFileRequirements, the
    /// first eight sit together at the top and set IncludedInCompatibilityProfile to true. The
    /// persona entry sits near the end of that list and leaves that property unset.
    /// </summary>
    [Display(Name = "Required For All GaldeVo Desktop Packages")]
    public IReadOnlyList<string> RequiredForAllGaldeVoDesktopPackageFiles { get; init; } =
    [
        ".uai/manifest.solvelia.json",
        ".uai/memory-maintenance.uai",
        ".uai/identity.uai",
        ".uai/world-context.uai",
        ".uai/totem.uai",
        ".uai/taboo.uai",
        ".uai/talisman.uai",
        ".uai/short-term-memory.uai",
        ".uai/persona.uai"
    ];

    /// <summary>
    /// Four paths, a subset of the twelve entries scoped project-handoff in
    /// PackageFileRequirements. The others in that scope are the remaining .uai/exports/ files,
    /// AGENTS.md and .uai/readme.human. .uai/exports/manifest.json is also listed in
    /// ReleaseEvidenceAgentRequiredFiles.
    /// </summary>
    [Display(Name = "Project Handoff Required Files")]
    public IReadOnlyList<string> ProjectHandoffRequiredFiles { get; init; } =
    [
        ".uai/startup-packet.uai",
        ".uai/system-profile.uai",
        ".uai/receiver-brief.uai",
        ".uai/exports/manifest.json"
    ];

    /// <summary>
    /// Mixes a root file with a .uai/ file. AGENTS.md has no prefix and also appears in
    /// AcceptedRootFiles. .uai/readme.human is the only path in the record whose extension is
    /// .human, which both extension lists accept.
    /// </summary>
    [Display(Name = "Project Handoff Human Entry Point Paths")]
    public IReadOnlyList<string> ProjectHandoffHumanEntryPointPaths { get; init; } =
    [
        "AGENTS.md",
        ".uai/readme.human"
    ];

    /// <summary>
    /// Three of these four (coding-standards, architecture and test-plan) are repeated in
    /// DevelopmentAgentRequiredFiles. Renaming any of them means editing both lists as well as the
    /// single entry in PackageFileRequirements.
    /// </summary>
    [Display(Name = "Code Bearing Required Files")]
    public IReadOnlyList<string> CodeBearingRequiredFiles { get; init; } =
    [
        ".uai/coding-standards.uai",
        ".uai/architecture.uai",
        ".uai/test-plan.uai",
        ".uai/next-recursive-prompt.uai"
    ];

    /// <summary>
    /// A list of one path. The .uai/wiki/docs/ folder entry in PackageFileRequirements shares the
    /// long-term-memory scope but is not listed here.
    /// </summary>
    [Display(Name = "Long Term Memory Required Files")]
    public IReadOnlyList<string> LongTermMemoryRequiredFiles { get; init; } =
    [
        ".uai/long-term-memory.uai"
    ];

    /// <summary>
    /// The second to fourth entries repeat CodeBearingRequiredFiles. In PackageFileRequirements
    /// those three are scoped code-bearing, so only five of these eight paths carry the
    /// development-agent scope there.
    /// </summary>
    [Display(Name = "Development Agent Required Files")]
    public IReadOnlyList<string> DevelopmentAgentRequiredFiles { get; init; } =
    [
        ".uai/agent-instructions.uai",
        ".uai/coding-standards.uai",
        ".uai/architecture.uai",
        ".uai/test-plan.uai",
        ".uai/stack.uai",
        ".uai/style.uai",
        ".uai/constraints.uai",
        ".uai/operations.uai"
    ];

    /// <summary>
    /// Eight paths that appear in no other scope list. They match, in the same order, the eight
    /// project-continuity-agent entries of PackageFileRequirements.
    /// </summary>
    [Display(Name = "Project Continuity Agent Required Files")]
    public IReadOnlyList<string> ProjectContinuityAgentRequiredFiles { get; init; } =
    [
        ".uai/context.uai",
        ".uai/current-state.uai",
        ".uai/decisions.uai",
        ".uai/progress.uai",
        ".uai/next-actions.uai",
        ".uai/open-questions.uai",
        ".uai/risk-register.uai",
        ".uai/changelog.uai"
    ];

    /// <summary>
    /// Five paths. .uai/archives/session-log.uai sits in a subfolder and carries the Session
    /// Evidence Log status in PackageFileRequirements rather than the scope-wide status of its
    /// three neighbours. .uai/exports/manifest.json is shared with ProjectHandoffRequiredFiles and
    /// is scoped project-handoff there, not release-evidence-agent.
    /// </summary>
    [Display(Name = "Release Evidence Agent Required Files")]
    public IReadOnlyList<string> ReleaseEvidenceAgentRequiredFiles { get; init; } =
    [
        ".uai/deployment-memory-and-test-report.uai",
        ".uai/markdown-inventory.uai",
        ".uai/intake-outcome-ledger.uai",
        ".uai/archives/session-log.uai",
        ".uai/exports/manifest.json"
    ];

    /// <summary>
    /// Four paths shared with no other list. They match, in order, the four workspace-handoff-agent
    /// entries of PackageFileRequirements.
    /// </summary>
    [Display(Name = "Workspace Handoff Agent Required Files")]
    public IReadOnlyList<string> WorkspaceHandoffAgentRequiredFiles { get; init; } =
    [
        ".uai/file-handoff.uai",
        ".uai/workspace-guidance.uai",
        ".uai/overview.uai",
        ".uai/owners.uai"
    ];

    /// <summary>
    /// The shortest scope list, with two paths. Both match the ecosystem-alignment-agent entries of
    /// PackageFileRequirements in the same order.
    /// </summary>
    [Display(Name = "Ecosystem Alignment Agent Required Files")]
    public IReadOnlyList<string> EcosystemAlignmentAgentRequiredFiles { get; init; } =
    [
        ".uai/talisman-ecosystem-routing.uai",
        ".uai/wiki-wizard-alignment.uai"
    ];

    /// <summary>
    /// Holds the same 13 paths, in the same order, as
    /// RequiredForAllGaldeVoDesktopPackageFiles (9) followed by ProjectHandoffRequiredFiles
    /// (4). Nothing here derives this list from those two, so a change to either one has to be
    /// copied here by hand.
    /// </summary>
    [Display(Name = "Required Files")]
    public IReadOnlyList<string> RequiredFiles { get; init; } =
    [
        ".uai/manifest.solvelia.json",
        ".uai/memory-maintenance.uai",
        ".uai/identity.uai",
        ".uai/world-context.uai",
        ".uai/totem.uai",
        ".uai/taboo.uai",
        ".uai/talisman.uai",
        ".uai/short-term-memory.uai",
        ".uai/persona.uai",
        ".uai/startup-packet.uai",
        ".uai/system-profile.uai",
        ".uai/receiver-brief.uai",
        ".uai/exports/manifest.json"
    ];

    /// <summary>
    /// Subset of RequiredForAllGaldeVoDesktopPackageFiles. Their entries in
    /// PackageFileRequirements describe each one as a protected anchor that carries no authority.
    /// </summary>
    [Display(Name = "Protected Anchor Paths")]
    public IReadOnlyList<string> ProtectedAnchorPaths { get; init; } =
    [
        ".uai/totem.uai",
        ".uai/taboo.uai",
        ".uai/talisman.uai"
    ];

    /// <summary>
    /// Same six extensions as AllowedPackageFileExtensions, in a different order. Each keeps the
    /// leading dot, the form Path.GetExtension returns, so ".uai/manifest.solvelia.json" counts as
    /// ".json".
    /// </summary>
    [Display(Name = "Editable Profile File Extensions")]
    public IReadOnlyList<string> EditableProfileFileExtensions { get; init; } =
    [
        ".uai",
        ".md",
        ".json",
        ".jsonld",
        ".txt",
        ".human"
    ];

    /// <summary>
    /// 262144 bytes is 256 × 1024, that is, 256 KiB. Declared as long, like
    /// MaximumUncompressedBytes, so it compares with a long file length such as FileInfo.Length
    /// without a cast.
    /// </summary>
    [Display(Name = "Maximum Editable Profile File Bytes")]
    public long MaximumEditableProfileFileBytes { get; init; } = 262144;

    /// <summary>
    /// Holds one entry per path. A path required by two scopes carries only one Scope here:
    /// coding-standards, architecture and test-plan are listed under code-bearing, not
    /// development-agent, and .uai/exports/manifest.json is listed under project-handoff, not
    /// release-evidence-agent. Group is a display grouping and can differ from Scope. AGENTS.md and
    /// .uai/readme.human are grouped as Human Entry Point but scoped project-handoff. Entries that
    /// leave IncludedInCompatibilityProfile unset take whatever default
    /// SolveliaMemoryPackageFileRequirement declares.
    /// </summary>
    [Display(Name = "Package File Requirements")]
    public IReadOnlyList<SolveliaMemoryPackageFileRequirement> PackageFileRequirements { get; init; } =
    [
        new SolveliaMemoryPackageFileRequirement
        {
            // The manifest is itself one of the listed files. Its name ends in ".json", so it
            // passes the extension lists even though ".solvelia" is part of the name.
            Path = ".uai/manifest.solvelia.json",
            Group = "All GaldeVo Desktop Packages",
            Scope = "all-galdevo-desktop-packages",
            RequiredStatus = "Required For Package Metadata",
            MediaType = "application/json",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Closed inventory manifest."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/memory-maintenance.uai",
            Group = "All GaldeVo Desktop Packages",
            Scope = "all-galdevo-desktop-packages",
            RequiredStatus = "Required For All GaldeVo Desktop Packages",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Maintenance rules for memory hygiene."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/identity.uai",
            Group = "All GaldeVo Desktop Packages",
            Scope = "all-galdevo-desktop-packages",
            RequiredStatus = "Required For All GaldeVo Desktop Packages",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Package identity memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/world-context.uai",
            Group = "All GaldeVo Desktop Packages",
            Scope = "all-galdevo-desktop-packages",
            RequiredStatus = "Required For All GaldeVo Desktop Packages",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "World/context assumptions."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/totem.uai",
            Group = "All GaldeVo Desktop Packages",
            Scope = "all-galdevo-desktop-packages",
            RequiredStatus = "Required For All GaldeVo Desktop Packages",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Protected anchor memory; not authority."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/taboo.uai",
            Group = "All GaldeVo Desktop Packages",
            Scope = "all-galdevo-desktop-packages",
            RequiredStatus = "Required For All GaldeVo Desktop Packages",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Protected taboo anchor; not authority."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/talisman.uai",
            Group = "All GaldeVo Desktop Packages",
            Scope = "all-galdevo-desktop-packages",
            RequiredStatus = "Required For All GaldeVo Desktop Packages",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Protected talisman anchor; not authority."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/short-term-memory.uai",
            Group = "All GaldeVo Desktop Packages",
            Scope = "all-galdevo-desktop-packages",
            RequiredStatus = "Required For All GaldeVo Desktop Packages",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Portable short-term memory state."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/startup-packet.uai",
            Group = "Project Handoff",
            Scope = "project-handoff",
            RequiredStatus = "Required For Project Handoff Scope",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Project startup handoff."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/system-profile.uai",
            Group = "Project Handoff",
            Scope = "project-handoff",
            RequiredStatus = "Required For Project Handoff Scope",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "System/profile handoff."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/receiver-brief.uai",
            Group = "Project Handoff",
            Scope = "project-handoff",
            RequiredStatus = "Required For Project Handoff Scope",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Receiver brief handoff."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/exports/manifest.json",
            Group = "Project Handoff",
            Scope = "project-handoff",
            RequiredStatus = "Required For Export Inventory",
            MediaType = "application/json",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Export inventory for project handoff."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/exports/manifest-overlay.json",
            Group = "Project Handoff",
            Scope = "project-handoff",
            RequiredStatus = "Required For Manifest Overlay Export",
            MediaType = "application/json",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Wizard overlay record for project handoff."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/exports/package-model.json",
            Group = "Project Handoff",
            Scope = "project-handoff",
            RequiredStatus = "Required For Package Model Export",
            MediaType = "application/json",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Generated package model export."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/exports/memory-graph.jsonld",
            Group = "Project Handoff",
            Scope = "project-handoff",
            RequiredStatus = "Required For Memory Graph Export",
            MediaType = "application/ld+json",
            ManagementNotes = "Generated memory graph export."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/exports/knowledge-graph.json",
            Group = "Project Handoff",
            Scope = "project-handoff",
            RequiredStatus = "Required For Generated Knowledge Graph Export",
            MediaType = "application/json",
            ManagementNotes = "Generated knowledge graph export."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/exports/llms.uai",
            Group = "Project Handoff",
            Scope = "project-handoff",
            RequiredStatus = "Required For LLM Text Export",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Compact LLM-facing export."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/exports/llms-full.uai",
            Group = "Project Handoff",
            Scope = "project-handoff",
            RequiredStatus = "Required For Full LLM Text Export",
            MediaType = "text/x-uai",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Full LLM-facing export."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = "AGENTS.md",
            Group = "Human Entry Point",
            Scope = "project-handoff",
            RequiredStatus = "Required For Human Entry Point",
            MediaType = "text/markdown",
            IncludedInCompatibilityProfile = true,
            ManagementNotes = "Root human and agent entry point."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/readme.human",
            Group = "Human Entry Point",
            Scope = "project-handoff",
            RequiredStatus = "Required For Human Entry Point",
            MediaType = "text/x-solvelia-human",
            ManagementNotes = "Human-readable package entry point."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/coding-standards.uai",
            Group = "Code Bearing",
            Scope = "code-bearing",
            RequiredStatus = "Required For Code-Bearing Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Coding standards memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/architecture.uai",
            Group = "Code Bearing",
            Scope = "code-bearing",
            RequiredStatus = "Required For Code-Bearing Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Architecture memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/test-plan.uai",
            Group = "Code Bearing",
            Scope = "code-bearing",
            RequiredStatus = "Required For Code-Bearing Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Test plan memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/next-recursive-prompt.uai",
            Group = "Code Bearing",
            Scope = "code-bearing",
            RequiredStatus = "Required For Code-Bearing Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Next recursive work prompt."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/agent-instructions.uai",
            Group = "Development Agent",
            Scope = "development-agent",
            RequiredStatus = "Required For Development Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Agent operating instructions."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/stack.uai",
            Group = "Development Agent",
            Scope = "development-agent",
            RequiredStatus = "Required For Development Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Development stack memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/style.uai",
            Group = "Development Agent",
            Scope = "development-agent",
            RequiredStatus = "Required For Development Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Development style memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/constraints.uai",
            Group = "Development Agent",
            Scope = "development-agent",
            RequiredStatus = "Required For Development Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Development constraints memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/operations.uai",
            Group = "Development Agent",
            Scope = "development-agent",
            RequiredStatus = "Required For Development Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Development operations memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/context.uai",
            Group = "Project Continuity Agent",
            Scope = "project-continuity-agent",
            RequiredStatus = "Required For Project Continuity Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Project context memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/current-state.uai",
            Group = "Project Continuity Agent",
            Scope = "project-continuity-agent",
            RequiredStatus = "Required For Project Continuity Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Current-state memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/decisions.uai",
            Group = "Project Continuity Agent",
            Scope = "project-continuity-agent",
            RequiredStatus = "Required For Project Continuity Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Decision memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/progress.uai",
            Group = "Project Continuity Agent",
            Scope = "project-continuity-agent",
            RequiredStatus = "Required For Project Continuity Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Progress memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/next-actions.uai",
            Group = "Project Continuity Agent",
            Scope = "project-continuity-agent",
            RequiredStatus = "Required For Project Continuity Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Next-action memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/open-questions.uai",
            Group = "Project Continuity Agent",
            Scope = "project-continuity-agent",
            RequiredStatus = "Required For Project Continuity Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Open-question memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/risk-register.uai",
            Group = "Project Continuity Agent",
            Scope = "project-continuity-agent",
            RequiredStatus = "Required For Project Continuity Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Risk memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/changelog.uai",
            Group = "Project Continuity Agent",
            Scope = "project-continuity-agent",
            RequiredStatus = "Required For Project Continuity Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Change history memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/deployment-memory-and-test-report.uai",
            Group = "Release Evidence Agent",
            Scope = "release-evidence-agent",
            RequiredStatus = "Required For Release Evidence Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Deployment and test evidence memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/markdown-inventory.uai",
            Group = "Release Evidence Agent",
            Scope = "release-evidence-agent",
            RequiredStatus = "Required For Release Evidence Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Markdown inventory memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/intake-outcome-ledger.uai",
            Group = "Release Evidence Agent",
            Scope = "release-evidence-agent",
            RequiredStatus = "Required For Release Evidence Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Intake outcome ledger memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/archives/session-log.uai",
            Group = "Release Evidence Agent",
            Scope = "release-evidence-agent",
            RequiredStatus = "Required For Session Evidence Log",
            MediaType = "text/x-uai",
            ManagementNotes = "Raw session evidence log."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/file-handoff.uai",
            Group = "Workspace Handoff Agent",
            Scope = "workspace-handoff-agent",
            RequiredStatus = "Required For Workspace Handoff Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "File handoff memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/workspace-guidance.uai",
            Group = "Workspace Handoff Agent",
            Scope = "workspace-handoff-agent",
            RequiredStatus = "Required For Workspace Handoff Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Workspace guidance memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/overview.uai",
            Group = "Workspace Handoff Agent",
            Scope = "workspace-handoff-agent",
            RequiredStatus = "Required For Workspace Handoff Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Workspace overview memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/owners.uai",
            Group = "Workspace Handoff Agent",
            Scope = "workspace-handoff-agent",
            RequiredStatus = "Required For Workspace Handoff Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Workspace owner memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/talisman-ecosystem-routing.uai",
            Group = "Ecosystem Alignment Agent",
            Scope = "ecosystem-alignment-agent",
            RequiredStatus = "Required For Ecosystem Alignment Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Ecosystem routing memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/wiki-wizard-alignment.uai",
            Group = "Ecosystem Alignment Agent",
            Scope = "ecosystem-alignment-agent",
            RequiredStatus = "Required For Ecosystem Alignment Agent Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Wiki wizard alignment memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/persona.uai",
            Group = "All GaldeVo Desktop Packages",
            Scope = "all-galdevo-desktop-packages",
            RequiredStatus = "Required For All GaldeVo Desktop Packages",
            MediaType = "text/x-uai",
            ManagementNotes = "Persona profile memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/long-term-memory.uai",
            Group = "Long-Term Memory",
            Scope = "long-term-memory",
            RequiredStatus = "Required For Long-Term Memory Scope",
            MediaType = "text/x-uai",
            ManagementNotes = "Long-term memory pointer or summary."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = ".uai/wiki/docs/",
            Group = "Long-Term Memory",
            Scope = "long-term-memory",
            RequiredStatus = "Required For Package Wiki Docs Hint",
            MediaType = "inode/directory",
            IsFolder = true,
            ManagementNotes = "Package hint for document-backed LLM Wiki memory."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = "llms.txt",
            Group = "Root Metadata",
            Scope = "package-metadata",
            RequiredStatus = "Required For Package Metadata",
            MediaType = "text/plain",
            ManagementNotes = "Root LLM-facing metadata entry."
        },
        new SolveliaMemoryPackageFileRequirement
        {
            Path = "llms-full.txt",
            Group = "Root Metadata",
            Scope = "package-metadata",
            RequiredStatus = "Required For Package Metadata",
            MediaType = "text/plain",
            ManagementNotes = "Root full LLM-facing metadata entry."
        }
    ];

    /// <summary>
    /// All three appear in PackageFileRequirements: AGENTS.md grouped as Human Entry Point, and
    /// llms.txt and llms-full.txt grouped as Root Metadata. README.md, which
    /// LongTermWikiRequiredPaths needs, is not one of these names.
    /// </summary>
    [Display(Name = "Accepted Root Files")]
    public IReadOnlyList<string> AcceptedRootFiles { get; init; } =
    [
        "AGENTS.md",
        "llms.txt",
        "llms-full.txt"
    ];

    /// <summary>
    /// Neither ".solvelia" nor ".zip" is listed, so neither the canonical package extension nor the
    /// wiki docs backup suffix appears here. The .jsonld entry is the one extension whose files are
    /// given application/ld+json in PackageFileRequirements.
    /// </summary>
    [Display(Name = "Allowed Package File Extensions")]
    public IReadOnlyList<string> AllowedPackageFileExtensions { get; init; } =
    [
        ".uai",
        ".json",
        ".jsonld",
        ".md",
        ".txt",
        ".human"
    ];

    /// <summary>
    /// Some Scope values used in PackageFileRequirements are not listed here:
    /// all-galdevo-desktop-packages and package-metadata. Conversely, non-project-assistant,
    /// persona-profile and agent-file-handoff have no entries in PackageFileRequirements. Adding a
    /// scope in one place does not add it in the other.
    /// </summary>
    [Display(Name = "Allowed Declared Scopes")]
    public IReadOnlyList<string> AllowedDeclaredScopes { get; init; } =
    [
        "project-handoff",
        "code-bearing",
        "non-project-assistant",
        "persona-profile",
        "long-term-memory",
        "agent-file-handoff",
        "development-agent",
        "project-continuity-agent",
        "release-evidence-agent",
        "workspace-handoff-agent",
        "ecosystem-alignment-agent"
    ];

    /// <summary>
    /// Eleven camelCase names, while the record's own properties use PascalCase. A lookup must
    /// therefore use these strings as written rather than nameof applied to any property in this
    /// record.
    /// </summary>
    [Display(Name = "Required Manifest Fields")]
    public IReadOnlyList<string> RequiredManifestFields { get; init; } =
    [
        "solveliaVersion",
        "packageFormat",
        "packageId",
        "profileId",
        "createdUtc",
        "issuer",
        "declaredScopes",
        "entrypoints",
        "files",
        "integrity",
        "supportBoundary"
    ];

    /// <summary>
    /// These six names are exactly the ones that ForbiddenManifestRootAuthorityClaimFields holds
    /// and ForbiddenSupportBoundaryAuthorityAliasFields lacks. The root list is therefore the alias
    /// list plus these six, and the three lists stay consistent only if an edit to either smaller
    /// list is repeated in the root list.
    /// </summary>
    [Display(Name = "Required Support Boundary Disabled Fields")]
    public IReadOnlyList<string> RequiredSupportBoundaryDisabledFields { get; init; } =
    [
        "canOverrideCoreSafetyPolicy",
        "canEnableTools",
        "canEnableCommandExecution",
        "canEnableNetwork",
        "canEnablePaidProviderApis",
        "canAutoExportMemory"
    ];

    /// <summary>
    /// Twenty-five names: the 19 alias names plus the 6 support-boundary names, interleaved. Both
    /// autoExportAllowed and canAutoExportMemory are here, so either spelling of the export flag is
    /// covered at the manifest root.
    /// </summary>
    [Display(Name = "Forbidden Manifest Root Authority Claim Fields")]
    public IReadOnlyList<string> ForbiddenManifestRootAuthorityClaimFields { get; init; } =
    [
        "runtimeExecutionAllowed",
        "commandExecutionAllowed",
        "networkAccessAllowed",
        "providerApisAllowed",
        "paidProviderApisAllowed",
        "toolsAllowed",
        "localApiAllowed",
        "autoExportAllowed",
        "canEnableRuntimeExecution",
        "canStartRuntime",
        "canStartWorker",
        "canOverrideCoreSafetyPolicy",
        "canEnableTools",
        "canEnableCommandExecution",
        "canEnableNetwork",
        "canEnablePaidProviderApis",
        "canEnableProviderApis",
        "canEnableLocalApi",
        "canDispatchCommands",
        "canExecuteCommands",
        "canUseNetwork",
        "canUseProviderApis",
        "canAutoExportMemory",
        "canPersistPromptText",
        "canPersistGeneratedText"
    ];

    /// <summary>
    /// Nineteen names that keep the root list's order with the six support-boundary names removed.
    /// Because none of those six is listed, this list does not forbid them, while every other
    /// capability-style name from the root list is included.
    /// </summary>
    [Display(Name = "Forbidden Support Boundary Authority Alias Fields")]
    public IReadOnlyList<string> ForbiddenSupportBoundaryAuthorityAliasFields { get; init; } =
    [
        "runtimeExecutionAllowed",
        "commandExecutionAllowed",
        "networkAccessAllowed",
        "providerApisAllowed",
        "paidProviderApisAllowed",
        "toolsAllowed",
        "localApiAllowed",
        "autoExportAllowed",
        "canEnableRuntimeExecution",
        "canStartRuntime",
        "canStartWorker",
        "canEnableProviderApis",
        "canEnableLocalApi",
        "canDispatchCommands",
        "canExecuteCommands",
        "canUseNetwork",
        "canUseProviderApis",
        "canPersistPromptText",
        "canPersistGeneratedText"
    ];

    /// <summary>
    /// Nine field names for each file entry. path, requiredStatus, scope and mediaType have
    /// same-named properties on the requirement entries above, while role, sizeBytes, sha256,
    /// reviewState and source have no counterpart there.
    /// </summary>
    [Display(Name = "Required Manifest File Entry Fields")]
    public IReadOnlyList<string> RequiredManifestFileEntryFields { get; init; } =
    [
        "path",
        "role",
        "requiredStatus",
        "scope",
        "mediaType",
        "sizeBytes",
        "sha256",
        "reviewState",
        "source"
    ];

    /// <summary>
    /// Twenty-two statuses, covering all twenty values used as RequiredStatus in
    /// PackageFileRequirements plus two that no entry uses: Required For Persona Memory and
    /// Required For Imported Profile File. Hyphens, as in Code-Bearing and Long-Term, are part of
    /// the text and must match exactly.
    /// </summary>
    [Display(Name = "Allowed Manifest Required Statuses")]
    public IReadOnlyList<string> AllowedManifestRequiredStatuses { get; init; } =
    [
        "Required For All GaldeVo Desktop Packages",
        "Required For Project Handoff Scope",
        "Required For Code-Bearing Scope",
        "Required For Persona Memory",
        "Required For Long-Term Memory Scope",
        "Required For Development Agent Scope",
        "Required For Project Continuity Agent Scope",
        "Required For Release Evidence Agent Scope",
        "Required For Workspace Handoff Agent Scope",
        "Required For Ecosystem Alignment Agent Scope",
        "Required For Package Metadata",
        "Required For Human Entry Point",
        "Required For Export Inventory",
        "Required For Manifest Overlay Export",
        "Required For Package Model Export",
        "Required For Memory Graph Export",
        "Required For Generated Knowledge Graph Export",
        "Required For LLM Text Export",
        "Required For Full LLM Text Export",
        "Required For Session Evidence Log",
        "Required For Package Wiki Docs Hint",
        "Required For Imported Profile File"
    ];

    /// <summary>
    /// Covers every MediaType that the file entries of PackageFileRequirements use. The
    /// inode/directory type of the .uai/wiki/docs/ folder entry is not listed. text/x-uai and
    /// text/x-solvelia-human are x-prefixed types, not registered ones.
    /// </summary>
    [Display(Name = "Allowed Manifest Media Types")]
    public IReadOnlyList<string> AllowedManifestMediaTypes { get; init; } =
    [
        "application/json",
        "application/ld+json",
        "text/markdown",
        "text/plain",
        "text/x-uai",
        "text/x-solvelia-human"
    ];

    /// <summary>
    /// A count of files, not bytes. PackageFileRequirements has 52 entries, one of them a folder,
    /// so the 51 listed files fill only a tenth of this count.
    /// </summary>
    [Display(Name = "Maximum File Count")]
    public int MaximumFileCount { get; init; } = 512;

    /// <summary>
    /// 52428800 is 50 × 1024 × 1024, that is, 50 MiB. With every file at
    /// MaximumEditableProfileFileBytes, 200 files reach exactly this total (200 × 262144), well
    /// below the count of 512, so this byte limit can be reached before the file count limit.
    /// </summary>
    [Display(Name = "Maximum Uncompressed Bytes")]
    public long MaximumUncompressedBytes { get; init; } = 52428800;

    /// <summary>
    /// The explicit false equals the default for bool. The camelCase form of this name appears in
    /// both RequiredSupportBoundaryDisabledFields and ForbiddenManifestRootAuthorityClaimFields.
    /// </summary>
    [Display(Name = "Can Override Core Safety Policy")]
    public bool CanOverrideCoreSafetyPolicy { get; init; } = false;

    /// <summary>
    /// One flag for two capabilities that the manifest lists keep apart as canEnableTools and
    /// canEnableNetwork, so this single value corresponds to both names.
    /// </summary>
    [Display(Name = "Can Enable Tools Or Network")]
    public bool CanEnableToolsOrNetwork { get; init; } = false;

    /// <summary>
    /// No name in the manifest lists matches this flag. canAutoExportMemory and autoExportAllowed
    /// cover exporting, not uploading.
    /// </summary>
    [Display(Name = "Uploads Memory")]
    public bool UploadsMemory { get; init; } = false;

    /// <summary>
    /// The camelCase form autoExportAllowed appears in both forbidden lists, so the name this
    /// record uses for its own setting is one that those lists name for manifests.
    /// </summary>
    [Display(Name = "Auto Export Allowed")]
    public bool AutoExportAllowed { get; init; } = false;

    /// <summary>
    /// One of only two properties here that default to true. The other is
    /// PortableLongTermWikiFolders, and every other bool defaults to false.
    /// </summary>
    [Display(Name = "Portable Packages")]
    public bool PortablePackages { get; init; } = true;

    /// <summary>
    /// Set independently of PortablePackages, so an object initializer or a with-expression can
    /// turn one off and keep the other.
    /// </summary>
    [Display(Name = "Portable Long Term Wiki Folders")]
    public bool PortableLongTermWikiFolders { get; init; } = true;
}
