using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes the audit of the first-party GaldeVo handoff archive candidate without fetching, vendoring, provider calls, runtime execution, or public claim promotion.
/// </summary>
public sealed record SolveliaLmRuntimeHandoffArchiveEvidence
{
    /// <summary>
    /// Gets the schema version.
    /// </summary>
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.solvelia-lm-runtime-handoff-archive.v1";

    /// <summary>
    /// Gets the UTC timestamp.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Gets the handoff archive state.
    /// </summary>
    [Display(Name = "State")]
    public SolveliaLmRuntimeHandoffArchiveState State { get; init; } = SolveliaLmRuntimeHandoffArchiveState.Blocked;

    /// <summary>
    /// Gets the archive path.
    /// </summary>
    [Display(Name = "Archive Path")]
    public string ArchivePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the archive file name.
    /// </summary>
    [Display(Name = "Archive File Name")]
    public string ArchiveFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the observed archive SHA-256 digest.
    /// </summary>
    [Display(Name = "Archive SHA 256")]
    public string ArchiveSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets the expected archive SHA-256 digest.
    /// </summary>
    [Display(Name = "Expected SHA 256")]
    public string ExpectedSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether the archive digest matches the expected digest.
    /// </summary>
    [Display(Name = "Archive SHA 256 Matches Expected")]
    public bool ArchiveSha256MatchesExpected { get; init; }

    /// <summary>
    /// Gets the number of inspected central-directory entries.
    /// </summary>
    [Display(Name = "Entry Count")]
    public int EntryCount { get; init; }

    /// <summary>
    /// Gets the number of expected source projects.
    /// </summary>
    [Display(Name = "Source Project Count")]
    public int SourceProjectCount { get; init; }

    /// <summary>
    /// Gets a value indicating whether required local GaldeVo source and test projects are represented.
    /// </summary>
    [Display(Name = "Required Local Projects Present")]
    public bool RequiredLocalProjectsPresent { get; init; }

    /// <summary>
    /// Gets projects that may later become importable only after non-fetching build evidence is current.
    /// </summary>
    [Display(Name = "Import Candidate Projects")]
    public IReadOnlyList<string> ImportCandidateProjects { get; init; } = [];

    /// <summary>
    /// Gets projects still blocked from direct source import into the SOLVELIA reference adapter feed-forward.
    /// </summary>
    [Display(Name = "Blocked Surface Projects")]
    public IReadOnlyList<string> BlockedSurfaceProjects { get; init; } = [];

    /// <summary>
    /// Gets projects intentionally excluded from this no-Tray mini phase by the inherited SOLVELIA no-Tray directive.
    /// </summary>
    [Display(Name = "Deferred Surface Projects")]
    public IReadOnlyList<string> DeferredSurfaceProjects { get; init; } = [];

    /// <summary>
    /// Gets unsafe archive paths. The list is bounded and path-only.
    /// </summary>
    [Display(Name = "Unsafe Entry Paths")]
    public IReadOnlyList<string> UnsafeEntryPaths { get; init; } = [];

    /// <summary>
    /// Gets duplicate archive paths. The list is bounded and path-only.
    /// </summary>
    [Display(Name = "Duplicate Entry Paths")]
    public IReadOnlyList<string> DuplicateEntryPaths { get; init; } = [];

    /// <summary>
    /// Gets symlink-like archive paths. The list is bounded and path-only.
    /// </summary>
    [Display(Name = "Symlink Entry Paths")]
    public IReadOnlyList<string> SymlinkEntryPaths { get; init; } = [];

    /// <summary>
    /// Gets parser-only executable archive paths outside an expected source or test directory.
    /// </summary>
    [Display(Name = "Unexpected Executable Entry Paths")]
    public IReadOnlyList<string> UnexpectedExecutableEntryPaths { get; init; } = [];

    /// <summary>
    /// Gets the deterministic safe temporary extraction directory.
    /// </summary>
    [Display(Name = "Clean Extraction Directory")]
    public string CleanExtractionDirectory { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether a safe extraction under temp-only storage succeeded.
    /// </summary>
    [Display(Name = "Clean Extraction Verified")]
    public bool CleanExtractionVerified { get; init; }

    /// <summary>
    /// Gets the number of safely extracted files.
    /// </summary>
    [Display(Name = "Extracted File Count")]
    public int ExtractedFileCount { get; init; }

    /// <summary>
    /// Gets the candidate package version observed in sanitized provenance or test evidence.
    /// </summary>
    [Display(Name = "Package Version")]
    public string PackageVersion { get; init; } = string.Empty;

    /// <summary>
    /// Gets the candidate SHA-256 observed in sanitized provenance or test evidence.
    /// </summary>
    [Display(Name = "Candidate SHA 256")]
    public string CandidateSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether candidate SHA-256 matches expectation.
    /// </summary>
    [Display(Name = "Candidate SHA 256 Matches Expected")]
    public bool CandidateSha256MatchesExpected { get; init; }

    /// <summary>
    /// Gets a value indicating whether package version matches expectation.
    /// </summary>
    [Display(Name = "Package Version Matches Expected")]
    public bool PackageVersionMatchesExpected { get; init; }

    /// <summary>
    /// Gets a value indicating whether candidate tests passed for source-hash-scoped execution evidence.
    /// </summary>
    [Display(Name = "Managed Tests Passed")]
    public bool ManagedTestsPassed { get; init; }

    /// <summary>
    /// Gets a value indicating whether managed execution evidence belongs to the current package source hash.
    /// </summary>
    [Display(Name = "Current Managed Execution Evidence Present")]
    public bool CurrentManagedExecutionEvidencePresent { get; init; }

    /// <summary>
    /// Gets a value indicating whether the audit incorrectly bound managed execution evidence to an older source hash.
    /// </summary>
    [Display(Name = "Inherited Managed Execution Evidence Accepted")]
    public bool InheritedManagedExecutionEvidenceAccepted { get; init; }

    /// <summary>
    /// Gets the number of passed tests in the candidate test run.
    /// </summary>
    [Display(Name = "Managed Passed Test Count")]
    public int ManagedPassedTestCount { get; init; }

    /// <summary>
    /// Gets the number of total tests in the candidate test run.
    /// </summary>
    [Display(Name = "Managed Total Test Count")]
    public int ManagedTotalTestCount { get; init; }

    /// <summary>
    /// Gets the observed GaldeVo-owned source line coverage percentage.
    /// </summary>
    [Display(Name = "GaldeVo Owned Source Coverage Percent")]
    public decimal GaldeVoOwnedSourceCoveragePercent { get; init; }

    /// <summary>
    /// Gets a value indicating whether deterministic fixture behavior is verified by source participation and snapshot tests.
    /// </summary>
    [Display(Name = "Deterministic Fixture Behavior Verified")]
    public bool DeterministicFixtureBehaviorVerified { get; init; }

    /// <summary>
    /// Gets the number of metadata-only SOLVELIA runtime context fields available for future explicit mapping.
    /// </summary>
    [Display(Name = "SOLVELIA Runtime Context Field Count")]
    public int SolveliaRuntimeContextFieldCount { get; init; }

    /// <summary>
    /// Gets a value indicating whether the archive extraction, checksum comparison, package version, and managed tests support reference-adapter parser evidence.
    /// </summary>
    [Display(Name = "Reference Adapter Adoption Evidence Passed")]
    public bool ReferenceAdapterAdoptionEvidencePassed { get; init; }

    /// <summary>
    /// Gets a value indicating whether archive paths, unsafe paths, symlink indicators, and temporary extraction stayed bounded and bytecode-only.
    /// </summary>
    [Display(Name = "Privacy Evidence Passed")]
    public bool PrivacyEvidencePassed { get; init; }

    /// <summary>
    /// Gets a value indicating whether production GaldeVo adoption is proven.
    /// </summary>
    [Display(Name = "Production GaldeVo Adoption Proven")]
    public bool ProductionGaldeVoAdoptionProven { get; init; }

    /// <summary>
    /// Gets claim boundary blockers.
    /// </summary>
    [Display(Name = "Claim Boundary Blockers")]
    public IReadOnlyList<string> ClaimBoundaryBlockers { get; init; } = [];

    /// <summary>
    /// Gets a value indicating whether runtime execution is allowed. It defaults to false.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether real provider APIs are allowed. It defaults to false.
    /// </summary>
    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether network access is allowed. It defaults to false.
    /// </summary>
    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether command execution is allowed. It defaults to false.
    /// </summary>
    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether telemetry is allowed. It defaults to false.
    /// </summary>
    [Display(Name = "Telemetry Allowed")]
    public bool TelemetryAllowed { get; init; }

    /// <summary>
    /// Gets any inherited or current findings.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
