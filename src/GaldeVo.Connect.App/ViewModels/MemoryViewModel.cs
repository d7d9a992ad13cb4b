/*
 * Holds the bindable state for the local memory screen: it pulls directories, the package
 * boundary, agent handoff status, the intake scan and the profile registry from the package
 * service and mirrors them into properties and observable collections. The import, intake, load,
 * export, save, snapshot and rollback commands each call the service, then pass the returned
 * registry to ApplyRegistryAndPortableCopyPlansAsync and reload the selected profile's files and
 * snapshots. Every reload keeps the user's selection by remembering the selected id, clearing and
 * refilling the collection, and reselecting by case-insensitive match with fallbacks. Wizard
 * capture runs as PrepareWizardExportCapture, then CompleteWizardExportCaptureAsync or
 * MarkWizardExportCaptureBlocked. The resulting preview state feeds the approval gate that
 * ImportSelectedAsync and ProcessIntakeAsync consult.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// Screen state for local .solvelia memory packages. Every command that writes data, whether import,
/// export, save, snapshot or rollback, needs its matching approval flag, and that flag is reset
/// after one use.
/// </summary>
public sealed class MemoryViewModel : ViewModelBase
{
    private const string SolveliaWizardUrl = "https://solvelia.org/en-us/tools/ai-memory-package-wizard/";

    private readonly ISolveliaMemoryPackageService memoryPackageService;
    private readonly ISolveliaWizardExportCaptureService wizardExportCaptureService;
    private readonly IUtcClock clock;
    private readonly IDesktopAppInstanceContext appInstanceContext;
    /// <summary>
    /// Approval checkboxes bound to the UI. exportApprovalChecked is shared by profile export and
    /// wiki docs export, and memoryProfileApprovalChecked is shared by save, snapshot and rollback,
    /// so one check enables only the next of those operations.
    /// </summary>
    private bool exportApprovalChecked;
    private bool memoryProfileApprovalChecked;
    private bool wizardImportApprovalChecked;
    /// <summary>
    /// Summary counts. Each is written only by the Apply* helper that refills the matching
    /// collection, so it always matches what was last applied.
    /// </summary>
    private int readyPackageCount;
    private int blockedPackageCount;
    private int profileCount;
    private int wikiRootCount;
    private int loadSessionCount;
    private int exportCount;
    private int profileFileCount;
    private int profileSnapshotCount;
    private int portableCopyPlanCount;
    private int agentFileHandoffContentActiveCount;
    private int agentFileHandoffImprovementActiveCount;
    private int agentFileHandoffTotalActiveCount;
    private int agentFileHandoffEvidenceCheckCount;
    private int agentFileHandoffEvidenceCheckPassedCount;
    /// <summary>
    /// Results of the most recent ProcessIntakeAsync call only. Refresh and single imports leave
    /// these values unchanged.
    /// </summary>
    private int lastIntakeProcessImportedCount;
    private int lastIntakeProcessBlockedCount;
    private long wizardStagedExportSizeBytes;
    private bool agentFileHandoffWorkspaceFound;
    private bool agentFileHandoffReadmeCountMismatch;
    private bool agentFileHandoffActiveBucketsClear;
    private bool agentFileHandoffRequiredEvidencePresent;
    private bool wizardExportCaptured;
    private bool wizardStagedExportReadyForImportApproval;
    private SolveliaMemoryPackageCandidate? selectedCandidate;
    private SolveliaMemoryProfileEntry? selectedProfile;
    private SolveliaLongTermMemoryRoot? selectedLongTermMemoryRoot;
    private SolveliaMemoryProfileFileEntry? selectedProfileFile;
    private SolveliaMemoryProfileSnapshotRecord? selectedProfileSnapshot;
    private SolveliaMemoryLoadSessionPortableCopyPlan? selectedPortableCopyPlan;
    private string memoryRootDirectory = string.Empty;
    private string intakeDirectory = string.Empty;
    private string profilesDirectory = string.Empty;
    private string importedPackagesDirectory = string.Empty;
    private string longTermWikiDirectory = string.Empty;
    private string exportsDirectory = string.Empty;
    private string profileSnapshotsDirectory = string.Empty;
    private string loadSessionsDirectory = string.Empty;
    private string registryPath = string.Empty;
    private string agentFileHandoffWorkspaceRoot = string.Empty;
    private string agentFileHandoffContentDirectory = string.Empty;
    private string agentFileHandoffImprovementDirectory = string.Empty;
    /// <summary>
    /// The "Not found" text matches the fallback that ApplyAgentFileHandoffStatus uses when the
    /// status has no declared README count, so the display reads the same before and after a scan.
    /// </summary>
    private string agentFileHandoffContentReadmeDeclaredCount = "Not found";
    private string agentFileHandoffImprovementReadmeDeclaredCount = "Not found";
    private string agentFileHandoffStatus = "Agent File Handoff distribution has not been scanned.";
    private string agentFileHandoffNextAction = "Refresh Memory to inspect the local workspace handoff buckets.";
    private string agentFileHandoffEvidenceSummary = "Distribution evidence has not been scanned.";
    private string wizardStatus = "SOLVELIA AI Memory Package Wizard has not been loaded.";
    private string wizardDownloadStageDirectory = string.Empty;
    private string wizardStagedExportFileName = string.Empty;
    private string wizardStagedExportPath = string.Empty;
    private string wizardStagedExportSha256 = string.Empty;
    private string wizardStagedExportValidationStatus = "No wizard export captured for intake preview.";
    /// <summary>
    /// Starting value until RefreshAsync replaces it from the boundary.
    /// RefreshSelectedProfileWorkspaceAsync also uses it as the second-choice file to select, so it
    /// must use the same relative path form as the file entries.
    /// </summary>
    private string requiredPersonaFilePath = ".uai/persona.uai";
    private string requiredPersonaStatus = "Required For All GaldeVo Desktop Packages";
    private string statusMessage = ".solvelia memory packages are local-only. Runtime, tools, network, provider APIs, and automatic export remain disabled.";
    private string selectedPackageName = string.Empty;
    private string selectedProfileId = string.Empty;
    private string selectedMemoryRootId = string.Empty;
    private string selectedProfileFilePath = string.Empty;
    private string selectedSnapshotId = string.Empty;
    private string memoryProfileFileContent = string.Empty;
    /// <summary>
    /// Memory root id sent only by shared loads. Isolated loads send an empty root id instead.
    /// </summary>
    private string sharedWikiRootId = "shared-memory";
    /// <summary>
    /// Seeded from the app instance context in the constructor. Later changes go through the
    /// CurrentAppInstanceId setter, which normalizes the value and writes it back to the context.
    /// </summary>
    private string currentAppInstanceId = string.Empty;
    private bool wizardDownloadSuppressionEnabled = true;

    /// <summary>
    /// All four services are required, and the constructor reads appInstanceContext immediately. No
    /// screen data is loaded here: collections and paths stay empty until RefreshAsync runs.
    /// </summary>
    public MemoryViewModel(
        ISolveliaMemoryPackageService memoryPackageService,
        ISolveliaWizardExportCaptureService wizardExportCaptureService,
        IUtcClock clock,
        IDesktopAppInstanceContext appInstanceContext)
    {
        this.memoryPackageService = memoryPackageService;
        this.wizardExportCaptureService = wizardExportCaptureService;
        this.clock = clock;
        this.appInstanceContext = appInstanceContext;
        // Writes the backing field directly rather than the property. This skips normalization and
        // avoids writing the value back into the context during construction.
        currentAppInstanceId = appInstanceContext.CurrentAppInstanceId;

        // Each command wraps the method with the matching name. RefreshProfileFilesCommand is the
        // one command bound to a private method, the profile workspace reload.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        ProcessIntakeCommand = new AsyncRelayCommand(ProcessIntakeAsync);
        ImportSelectedCommand = new AsyncRelayCommand(ImportSelectedAsync);
        LoadSelectedIsolatedCommand = new AsyncRelayCommand(LoadSelectedIsolatedAsync);
        LoadSelectedSharedCommand = new AsyncRelayCommand(LoadSelectedSharedAsync);
        ExportSelectedProfileCommand = new AsyncRelayCommand(ExportSelectedProfileAsync);
        ExportSelectedWikiDocsCommand = new AsyncRelayCommand(ExportSelectedWikiDocsAsync);
        RefreshProfileFilesCommand = new AsyncRelayCommand(RefreshSelectedProfileWorkspaceAsync);
        ReadSelectedProfileFileCommand = new AsyncRelayCommand(ReadSelectedProfileFileAsync);
        SaveSelectedProfileFileCommand = new AsyncRelayCommand(SaveSelectedProfileFileAsync);
        CreateProfileSnapshotCommand = new AsyncRelayCommand(CreateProfileSnapshotAsync);
        RollbackProfileSnapshotCommand = new AsyncRelayCommand(RollbackProfileSnapshotAsync);
    }

    [Display(Name = "Refresh Command")]
    public IAsyncRelayCommand RefreshCommand { get; }

    [Display(Name = "Process Intake Command")]
    public IAsyncRelayCommand ProcessIntakeCommand { get; }

    [Display(Name = "Import Selected Command")]
    public IAsyncRelayCommand ImportSelectedCommand { get; }

    [Display(Name = "Load Selected Isolated Command")]
    public IAsyncRelayCommand LoadSelectedIsolatedCommand { get; }

    [Display(Name = "Load Selected Shared Command")]
    public IAsyncRelayCommand LoadSelectedSharedCommand { get; }

    [Display(Name = "Export Selected Profile Command")]
    public IAsyncRelayCommand ExportSelectedProfileCommand { get; }

    [Display(Name = "Export Selected Wiki Docs Command")]
    public IAsyncRelayCommand ExportSelectedWikiDocsCommand { get; }

    [Display(Name = "Refresh Profile Files Command")]
    public IAsyncRelayCommand RefreshProfileFilesCommand { get; }

    [Display(Name = "Read Selected Profile File Command")]
    public IAsyncRelayCommand ReadSelectedProfileFileCommand { get; }

    [Display(Name = "Save Selected Profile File Command")]
    public IAsyncRelayCommand SaveSelectedProfileFileCommand { get; }

    [Display(Name = "Create Profile Snapshot Command")]
    public IAsyncRelayCommand CreateProfileSnapshotCommand { get; }

    [Display(Name = "Rollback Profile Snapshot Command")]
    public IAsyncRelayCommand RollbackProfileSnapshotCommand { get; }

    [Display(Name = "Wizard URL")]
    public string WizardUrl => SolveliaWizardUrl;

    [Display(Name = "Selected Candidate")]
    public SolveliaMemoryPackageCandidate? SelectedCandidate
    {
        get => selectedCandidate;
        set
        {
            if (SetProperty(ref selectedCandidate, value))
            {
                SelectedPackageName = value?.Name ?? string.Empty;
            }
        }
    }

    [Display(Name = "Selected Profile")]
    public SolveliaMemoryProfileEntry? SelectedProfile
    {
        get => selectedProfile;
        set
        {
            if (SetProperty(ref selectedProfile, value))
            {
                SelectedProfileId = value?.ProfileId ?? string.Empty;
            }
        }
    }

    [Display(Name = "Selected Long Term Memory Root")]
    public SolveliaLongTermMemoryRoot? SelectedLongTermMemoryRoot
    {
        get => selectedLongTermMemoryRoot;
        set
        {
            if (SetProperty(ref selectedLongTermMemoryRoot, value))
            {
                SelectedMemoryRootId = value?.MemoryRootId ?? string.Empty;
            }
        }
    }

    [Display(Name = "Selected Profile File")]
    public SolveliaMemoryProfileFileEntry? SelectedProfileFile
    {
        get => selectedProfileFile;
        set
        {
            if (SetProperty(ref selectedProfileFile, value))
            {
                SelectedProfileFilePath = value?.RelativePath ?? string.Empty;
                MemoryProfileFileContent = string.Empty;
            }
        }
    }

    [Display(Name = "Selected Profile Snapshot")]
    public SolveliaMemoryProfileSnapshotRecord? SelectedProfileSnapshot
    {
        get => selectedProfileSnapshot;
        set
        {
            if (SetProperty(ref selectedProfileSnapshot, value))
            {
                SelectedSnapshotId = value?.SnapshotId ?? string.Empty;
            }
        }
    }

    [Display(Name = "Selected Portable Copy Plan")]
    public SolveliaMemoryLoadSessionPortableCopyPlan? SelectedPortableCopyPlan
    {
        get => selectedPortableCopyPlan;
        set => SetProperty(ref selectedPortableCopyPlan, value);
    }

    /// <summary>
    /// The directory and registry path properties have private setters and are filled only by
    /// RefreshAsync. Until the first refresh they are empty strings.
    /// </summary>
    [Display(Name = "Memory Root Directory")]
    public string MemoryRootDirectory
    {
        get => memoryRootDirectory;
        private set => SetProperty(ref memoryRootDirectory, value);
    }

    [Display(Name = "Intake Directory")]
    public string IntakeDirectory
    {
        get => intakeDirectory;
        private set => SetProperty(ref intakeDirectory, value);
    }

    [Display(Name = "Profiles Directory")]
    public string ProfilesDirectory
    {
        get => profilesDirectory;
        private set => SetProperty(ref profilesDirectory, value);
    }

    [Display(Name = "Imported Packages Directory")]
    public string ImportedPackagesDirectory
    {
        get => importedPackagesDirectory;
        private set => SetProperty(ref importedPackagesDirectory, value);
    }

    [Display(Name = "Long Term Wiki Directory")]
    public string LongTermWikiDirectory
    {
        get => longTermWikiDirectory;
        private set => SetProperty(ref longTermWikiDirectory, value);
    }

    [Display(Name = "Exports Directory")]
    public string ExportsDirectory
    {
        get => exportsDirectory;
        private set => SetProperty(ref exportsDirectory, value);
    }

    [Display(Name = "Profile Snapshots Directory")]
    public string ProfileSnapshotsDirectory
    {
        get => profileSnapshotsDirectory;
        private set => SetProperty(ref profileSnapshotsDirectory, value);
    }

    [Display(Name = "Load Sessions Directory")]
    public string LoadSessionsDirectory
    {
        get => loadSessionsDirectory;
        private set => SetProperty(ref loadSessionsDirectory, value);
    }

    [Display(Name = "Registry Path")]
    public string RegistryPath
    {
        get => registryPath;
        private set => SetProperty(ref registryPath, value);
    }

    /// <summary>
    /// The Agent File Handoff properties are written only by ApplyAgentFileHandoffStatus, which
    /// copies one status object field by field, so they always describe the same scan.
    /// </summary>
    [Display(Name = "Agent File Handoff Workspace Found")]
    public bool AgentFileHandoffWorkspaceFound
    {
        get => agentFileHandoffWorkspaceFound;
        private set => SetProperty(ref agentFileHandoffWorkspaceFound, value);
    }

    [Display(Name = "Agent File Handoff Workspace Root")]
    public string AgentFileHandoffWorkspaceRoot
    {
        get => agentFileHandoffWorkspaceRoot;
        private set => SetProperty(ref agentFileHandoffWorkspaceRoot, value);
    }

    [Display(Name = "Agent File Handoff Content Directory")]
    public string AgentFileHandoffContentDirectory
    {
        get => agentFileHandoffContentDirectory;
        private set => SetProperty(ref agentFileHandoffContentDirectory, value);
    }

    [Display(Name = "Agent File Handoff Improvement Directory")]
    public string AgentFileHandoffImprovementDirectory
    {
        get => agentFileHandoffImprovementDirectory;
        private set => SetProperty(ref agentFileHandoffImprovementDirectory, value);
    }

    [Display(Name = "Agent File Handoff Content Active Count")]
    public int AgentFileHandoffContentActiveCount
    {
        get => agentFileHandoffContentActiveCount;
        private set => SetProperty(ref agentFileHandoffContentActiveCount, value);
    }

    [Display(Name = "Agent File Handoff Improvement Active Count")]
    public int AgentFileHandoffImprovementActiveCount
    {
        get => agentFileHandoffImprovementActiveCount;
        private set => SetProperty(ref agentFileHandoffImprovementActiveCount, value);
    }

    [Display(Name = "Agent File Handoff Total Active Count")]
    public int AgentFileHandoffTotalActiveCount
    {
        get => agentFileHandoffTotalActiveCount;
        private set => SetProperty(ref agentFileHandoffTotalActiveCount, value);
    }

    /// <summary>
    /// Kept as a string rather than a number so the UI can show "Not found" when the status has no
    /// count.
    /// </summary>
    [Display(Name = "Agent File Handoff Content README Count")]
    public string AgentFileHandoffContentReadmeDeclaredCount
    {
        get => agentFileHandoffContentReadmeDeclaredCount;
        private set => SetProperty(ref agentFileHandoffContentReadmeDeclaredCount, value);
    }

    [Display(Name = "Agent File Handoff Improvement README Count")]
    public string AgentFileHandoffImprovementReadmeDeclaredCount
    {
        get => agentFileHandoffImprovementReadmeDeclaredCount;
        private set => SetProperty(ref agentFileHandoffImprovementReadmeDeclaredCount, value);
    }

    [Display(Name = "Agent File Handoff README Count Mismatch")]
    public bool AgentFileHandoffReadmeCountMismatch
    {
        get => agentFileHandoffReadmeCountMismatch;
        private set => SetProperty(ref agentFileHandoffReadmeCountMismatch, value);
    }

    [Display(Name = "Agent File Handoff Active Buckets Clear")]
    public bool AgentFileHandoffActiveBucketsClear
    {
        get => agentFileHandoffActiveBucketsClear;
        private set => SetProperty(ref agentFileHandoffActiveBucketsClear, value);
    }

    [Display(Name = "Agent File Handoff Status")]
    public string AgentFileHandoffStatus
    {
        get => agentFileHandoffStatus;
        private set => SetProperty(ref agentFileHandoffStatus, value);
    }

    [Display(Name = "Agent File Handoff Next Action")]
    public string AgentFileHandoffNextAction
    {
        get => agentFileHandoffNextAction;
        private set => SetProperty(ref agentFileHandoffNextAction, value);
    }

    [Display(Name = "Agent File Handoff Evidence Summary")]
    public string AgentFileHandoffEvidenceSummary
    {
        get => agentFileHandoffEvidenceSummary;
        private set => SetProperty(ref agentFileHandoffEvidenceSummary, value);
    }

    [Display(Name = "Agent File Handoff Evidence Check Count")]
    public int AgentFileHandoffEvidenceCheckCount
    {
        get => agentFileHandoffEvidenceCheckCount;
        private set => SetProperty(ref agentFileHandoffEvidenceCheckCount, value);
    }

    [Display(Name = "Agent File Handoff Evidence Passed Count")]
    public int AgentFileHandoffEvidenceCheckPassedCount
    {
        get => agentFileHandoffEvidenceCheckPassedCount;
        private set => SetProperty(ref agentFileHandoffEvidenceCheckPassedCount, value);
    }

    [Display(Name = "Agent File Handoff Required Evidence Present")]
    public bool AgentFileHandoffRequiredEvidencePresent
    {
        get => agentFileHandoffRequiredEvidencePresent;
        private set => SetProperty(ref agentFileHandoffRequiredEvidencePresent, value);
    }

    [Display(Name = "Wizard Status")]
    public string WizardStatus
    {
        get => wizardStatus;
        private set => SetProperty(ref wizardStatus, value);
    }

    /// <summary>
    /// Set from the capture service on refresh and wizard initialization, then from the preparation
    /// and completion results during a capture.
    /// </summary>
    [Display(Name = "Wizard Download Stage Directory")]
    public string WizardDownloadStageDirectory
    {
        get => wizardDownloadStageDirectory;
        private set => SetProperty(ref wizardDownloadStageDirectory, value);
    }

    [Display(Name = "Wizard Staged Export File Name")]
    public string WizardStagedExportFileName
    {
        get => wizardStagedExportFileName;
        private set => SetProperty(ref wizardStagedExportFileName, value);
    }

    [Display(Name = "Wizard Staged Export Path")]
    public string WizardStagedExportPath
    {
        get => wizardStagedExportPath;
        private set => SetProperty(ref wizardStagedExportPath, value);
    }

    [Display(Name = "Wizard Staged Export SHA 256")]
    public string WizardStagedExportSha256
    {
        get => wizardStagedExportSha256;
        private set => SetProperty(ref wizardStagedExportSha256, value);
    }

    /// <summary>
    /// First set from the capture result, then overwritten by the preview candidate's size when a
    /// preview carries a candidate. Reset to 0 when a capture is prepared or blocked.
    /// </summary>
    [Display(Name = "Wizard Staged Export Size Bytes")]
    public long WizardStagedExportSizeBytes
    {
        get => wizardStagedExportSizeBytes;
        private set => SetProperty(ref wizardStagedExportSizeBytes, value);
    }

    [Display(Name = "Wizard Staged Export Ready For Import Approval")]
    public bool WizardStagedExportReadyForImportApproval
    {
        get => wizardStagedExportReadyForImportApproval;
        private set => SetProperty(ref wizardStagedExportReadyForImportApproval, value);
    }

    [Display(Name = "Wizard Import Approval Checked")]
    public bool WizardImportApprovalChecked
    {
        get => wizardImportApprovalChecked;
        set => SetProperty(ref wizardImportApprovalChecked, value);
    }

    [Display(Name = "Wizard Staged Export Validation Status")]
    public string WizardStagedExportValidationStatus
    {
        get => wizardStagedExportValidationStatus;
        private set => SetProperty(ref wizardStagedExportValidationStatus, value);
    }

    [Display(Name = "Wizard Download Suppression Enabled")]
    public bool WizardDownloadSuppressionEnabled
    {
        get => wizardDownloadSuppressionEnabled;
        private set => SetProperty(ref wizardDownloadSuppressionEnabled, value);
    }

    [Display(Name = "Wizard Export Captured")]
    public bool WizardExportCaptured
    {
        get => wizardExportCaptured;
        private set => SetProperty(ref wizardExportCaptured, value);
    }

    [Display(Name = "Required Persona File Path")]
    public string RequiredPersonaFilePath
    {
        get => requiredPersonaFilePath;
        private set => SetProperty(ref requiredPersonaFilePath, value);
    }

    [Display(Name = "Required Persona Status")]
    public string RequiredPersonaStatus
    {
        get => requiredPersonaStatus;
        private set => SetProperty(ref requiredPersonaStatus, value);
    }

    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    [Display(Name = "Selected Package Name")]
    public string SelectedPackageName
    {
        get => selectedPackageName;
        private set => SetProperty(ref selectedPackageName, value);
    }

    [Display(Name = "Selected Profile ID")]
    public string SelectedProfileId
    {
        get => selectedProfileId;
        private set => SetProperty(ref selectedProfileId, value);
    }

    [Display(Name = "Selected Memory Root ID")]
    public string SelectedMemoryRootId
    {
        get => selectedMemoryRootId;
        private set => SetProperty(ref selectedMemoryRootId, value);
    }

    [Display(Name = "Selected Profile File Path")]
    public string SelectedProfileFilePath
    {
        get => selectedProfileFilePath;
        private set => SetProperty(ref selectedProfileFilePath, value);
    }

    [Display(Name = "Selected Snapshot ID")]
    public string SelectedSnapshotId
    {
        get => selectedSnapshotId;
        private set => SetProperty(ref selectedSnapshotId, value);
    }

    [Display(Name = "Memory Profile File Content")]
    public string MemoryProfileFileContent
    {
        get => memoryProfileFileContent;
        set => SetProperty(ref memoryProfileFileContent, value);
    }

    [Display(Name = "Shared Wiki Root ID")]
    public string SharedWikiRootId
    {
        get => sharedWikiRootId;
        set => SetProperty(ref sharedWikiRootId, value);
    }

    [Display(Name = "Current App Instance ID")]
    public string CurrentAppInstanceId
    {
        get => currentAppInstanceId;
        // Normalizes through the context, stores the normalized value in the context, then stores
        // it locally. The context and this property therefore always hold the same id, and
        // SetProperty compares against the normalized form.
        set
        {
            var normalized = appInstanceContext.NormalizeAppInstanceId(value);
            appInstanceContext.SetCurrentAppInstanceId(normalized);
            SetProperty(ref currentAppInstanceId, normalized);
        }
    }

    [Display(Name = "Export Approval Checked")]
    public bool ExportApprovalChecked
    {
        get => exportApprovalChecked;
        set => SetProperty(ref exportApprovalChecked, value);
    }

    [Display(Name = "Memory Profile Approval Checked")]
    public bool MemoryProfileApprovalChecked
    {
        get => memoryProfileApprovalChecked;
        set => SetProperty(ref memoryProfileApprovalChecked, value);
    }

    [Display(Name = "Ready Package Count")]
    public int ReadyPackageCount
    {
        get => readyPackageCount;
        private set => SetProperty(ref readyPackageCount, value);
    }

    [Display(Name = "Blocked Package Count")]
    public int BlockedPackageCount
    {
        get => blockedPackageCount;
        private set => SetProperty(ref blockedPackageCount, value);
    }

    [Display(Name = "Profile Count")]
    public int ProfileCount
    {
        get => profileCount;
        private set => SetProperty(ref profileCount, value);
    }

    [Display(Name = "Wiki Root Count")]
    public int WikiRootCount
    {
        get => wikiRootCount;
        private set => SetProperty(ref wikiRootCount, value);
    }

    [Display(Name = "Load Session Count")]
    public int LoadSessionCount
    {
        get => loadSessionCount;
        private set => SetProperty(ref loadSessionCount, value);
    }

    [Display(Name = "Export Count")]
    public int ExportCount
    {
        get => exportCount;
        private set => SetProperty(ref exportCount, value);
    }

    [Display(Name = "Profile File Count")]
    public int ProfileFileCount
    {
        get => profileFileCount;
        private set => SetProperty(ref profileFileCount, value);
    }

    [Display(Name = "Profile Snapshot Count")]
    public int ProfileSnapshotCount
    {
        get => profileSnapshotCount;
        private set => SetProperty(ref profileSnapshotCount, value);
    }

    [Display(Name = "Portable Copy Plan Count")]
    public int PortableCopyPlanCount
    {
        get => portableCopyPlanCount;
        private set => SetProperty(ref portableCopyPlanCount, value);
    }

    [Display(Name = "Last Intake Process Imported Count")]
    public int LastIntakeProcessImportedCount
    {
        get => lastIntakeProcessImportedCount;
        private set => SetProperty(ref lastIntakeProcessImportedCount, value);
    }

    [Display(Name = "Last Intake Process Blocked Count")]
    public int LastIntakeProcessBlockedCount
    {
        get => lastIntakeProcessBlockedCount;
        private set => SetProperty(ref lastIntakeProcessBlockedCount, value);
    }

    [Display(Name = "Runtime Boundary Status")]
    public string RuntimeBoundaryStatus => "Runtime execution is disabled; .solvelia memory cannot enable tools, network, provider APIs, or command execution.";

    /// <summary>
    /// The collections are get-only and are only cleared and refilled, never replaced, so bindings
    /// stay attached to the same instances across reloads.
    /// </summary>
    [Display(Name = "Candidates")]
    public ObservableCollection<SolveliaMemoryPackageCandidate> Candidates { get; } = new();

    [Display(Name = "Profiles")]
    public ObservableCollection<SolveliaMemoryProfileEntry> Profiles { get; } = new();

    [Display(Name = "Long Term Memory Roots")]
    public ObservableCollection<SolveliaLongTermMemoryRoot> LongTermMemoryRoots { get; } = new();

    [Display(Name = "Load Sessions")]
    public ObservableCollection<SolveliaMemoryLoadSession> LoadSessions { get; } = new();

    [Display(Name = "Portable Copy Plans")]
    public ObservableCollection<SolveliaMemoryLoadSessionPortableCopyPlan> PortableCopyPlans { get; } = new();

    [Display(Name = "Exports")]
    public ObservableCollection<SolveliaMemoryExportRecord> Exports { get; } = new();

    [Display(Name = "Profile Files")]
    public ObservableCollection<SolveliaMemoryProfileFileEntry> ProfileFiles { get; } = new();

    [Display(Name = "Profile Snapshots")]
    public ObservableCollection<SolveliaMemoryProfileSnapshotRecord> ProfileSnapshots { get; } = new();

    [Display(Name = "Package File Requirements")]
    public ObservableCollection<SolveliaMemoryPackageFileRequirement> PackageFileRequirements { get; } = new();

    [Display(Name = "Agent File Handoff Active Files")]
    public ObservableCollection<SolveliaAgentFileHandoffActiveFile> AgentFileHandoffActiveFiles { get; } = new();

    [Display(Name = "Agent File Handoff Evidence Checks")]
    public ObservableCollection<SolveliaAgentFileHandoffEvidenceCheck> AgentFileHandoffEvidenceChecks { get; } = new();

    [Display(Name = "Wizard Staged Export Findings")]
    public ObservableCollection<string> WizardStagedExportFindings { get; } = new();

    /// <summary>
    /// Full reload: paths, boundary and handoff status first, then intake scan, registry, portable
    /// copy plans and the selected profile workspace. The workspace reload comes last because it
    /// depends on the SelectedProfile that applying the registry picks.
    /// </summary>
    public async Task RefreshAsync()
    {
        MemoryRootDirectory = memoryPackageService.GetMemoryRootDirectory();
        IntakeDirectory = memoryPackageService.GetIntakeDirectory();
        ProfilesDirectory = memoryPackageService.GetProfilesDirectory();
        ImportedPackagesDirectory = memoryPackageService.GetImportedPackagesDirectory();
        LongTermWikiDirectory = memoryPackageService.GetLongTermWikiDirectory();
        ExportsDirectory = memoryPackageService.GetExportsDirectory();
        ProfileSnapshotsDirectory = memoryPackageService.GetProfileSnapshotsDirectory();
        LoadSessionsDirectory = memoryPackageService.GetLoadSessionsDirectory();
        RegistryPath = memoryPackageService.GetRegistryPath();
        WizardDownloadStageDirectory = wizardExportCaptureService.GetDownloadStageDirectory();

        // The boundary is applied before any workspace reload so RequiredPersonaFilePath is
        // current when file reselection uses it as a fallback.
        var boundary = memoryPackageService.GetBoundary();
        RequiredPersonaFilePath = boundary.RequiredPersonaFilePath;
        RequiredPersonaStatus = boundary.RequiredPersonaStatus;
        ApplyPackageFileRequirements(boundary);
        // Each service call reads clock.UtcNow separately, so the timestamps passed within one
        // refresh can differ slightly.
        ApplyAgentFileHandoffStatus(memoryPackageService.GetAgentFileHandoffDistributionStatus(clock.UtcNow()));

        // ConfigureAwait(true) resumes on the captured context, so the property and collection
        // updates after each await stay on the caller's thread. The same holds for every await in
        // this class.
        var scan = await memoryPackageService.ScanPackagesAsync(clock.UtcNow()).ConfigureAwait(true);
        // The registry is loaded before the scan is applied, but both are applied only after both
        // awaits finish.
        var registry = await memoryPackageService.LoadRegistryAsync().ConfigureAwait(true);
        ApplyScan(scan);
        await ApplyRegistryAndPortableCopyPlansAsync(registry).ConfigureAwait(true);
        await RefreshSelectedProfileWorkspaceAsync().ConfigureAwait(true);
        // Reports the raw candidate count from the scan. For example, 3 ready and 1 blocked
        // package give "Scanned 4".
        StatusMessage = $"Scanned {scan.Candidates.Count} .solvelia intake package(s). Runtime remains disabled.";
    }

    /// <summary>
    /// Called once the wizard page is loaded. It forces download suppression on and refreshes the
    /// staging directory, and it does not touch any staged capture state.
    /// </summary>
    public void MarkWizardInitialized()
    {
        WizardDownloadSuppressionEnabled = true;
        WizardDownloadStageDirectory = wizardExportCaptureService.GetDownloadStageDirectory();
        WizardStatus = "SOLVELIA wizard loaded. Browser download UI is suppressed; package exports are staged into app-local intake.";
    }

    /// <summary>
    /// Returns the path where the browser should save the wizard export, or an empty string when
    /// capture cannot proceed. All staged capture fields and the preview are reset before the
    /// outcome is checked, so a failed preparation leaves nothing from a previous capture.
    /// </summary>
    public string PrepareWizardExportCapture(string? browserResultPath)
    {
        var preparation = wizardExportCaptureService.PrepareCapture(browserResultPath, clock.UtcNow());
        WizardDownloadStageDirectory = preparation.IntakeDirectory;
        WizardDownloadSuppressionEnabled = preparation.BrowserDownloadUiSuppressed;
        WizardExportCaptured = false;
        WizardImportApprovalChecked = false;
        WizardStagedExportFileName = string.Empty;
        WizardStagedExportPath = string.Empty;
        WizardStagedExportSha256 = string.Empty;
        WizardStagedExportSizeBytes = 0;
        ClearWizardPreview("Wizard export capture is waiting for a staged package.");
        WizardStatus = preparation.Message;
        // Both conditions are required. A Success outcome with a blank target path still returns
        // empty and leaves the file name and path fields blank.
        if (preparation.Outcome != SolveliaMemoryPackageOutcome.Success || string.IsNullOrWhiteSpace(preparation.TargetPath))
        {
            return string.Empty;
        }

        WizardStagedExportFileName = preparation.FileName;
        WizardStagedExportPath = preparation.TargetPath;
        return preparation.TargetPath;
    }

    /// <summary>
    /// Copies the capture result into the staged fields even when the capture failed, so the UI
    /// shows whatever the service reported. Any pending wizard approval is cleared before the
    /// preview is evaluated.
    /// </summary>
    public async Task CompleteWizardExportCaptureAsync(string? capturedPath)
    {
        var result = await wizardExportCaptureService.CompleteCaptureAsync(capturedPath, clock.UtcNow()).ConfigureAwait(true);
        WizardDownloadStageDirectory = result.IntakeDirectory;
        WizardStagedExportPath = result.CapturedPath;
        WizardStagedExportFileName = result.FileName;
        WizardStagedExportSizeBytes = result.CapturedSizeBytes;
        WizardStagedExportSha256 = result.CapturedSha256;
        WizardExportCaptured = result.ExportCaptured;
        WizardImportApprovalChecked = false;
        // A capture without a preview is treated as failed. Its message becomes both the wizard
        // status and the validation status.
        if (!result.ExportCaptured || result.Preview is null)
        {
            WizardStatus = result.Message;
            ClearWizardPreview(result.Message);
            return;
        }

        // Rescans intake first so the newly staged file is in Candidates before it is selected by
        // file name. ApplyWizardPreview may then reselect by the preview candidate's name.
        await RefreshScanOnlyAsync().ConfigureAwait(true);
        SelectedCandidate = Candidates.FirstOrDefault(candidate => string.Equals(candidate.Name, WizardStagedExportFileName, StringComparison.OrdinalIgnoreCase));
        ApplyWizardPreview(result.Preview);
    }

    /// <summary>
    /// A null or whitespace message falls back to a default status text. The staged fields are
    /// reset the same way as in PrepareWizardExportCapture.
    /// </summary>
    public void MarkWizardExportCaptureBlocked(string? message)
    {
        WizardStatus = string.IsNullOrWhiteSpace(message) ? "Wizard export capture was blocked." : message;
        WizardExportCaptured = false;
        WizardImportApprovalChecked = false;
        WizardStagedExportFileName = string.Empty;
        WizardStagedExportPath = string.Empty;
        WizardStagedExportSizeBytes = 0;
        WizardStagedExportSha256 = string.Empty;
        ClearWizardPreview("Wizard export capture was blocked before package preview.");
    }

    /// <summary>
    /// Imports the selected intake candidate. The wizard gate can block it, and the method then
    /// refreshes the registry, plans, intake list and workspace in that order.
    /// </summary>
    public async Task ImportSelectedAsync()
    {
        if (SelectedCandidate is null)
        {
            StatusMessage = "Select a .solvelia package from intake before import.";
            return;
        }

        // The gate is built from the wizard state at this moment. When it says this candidate name
        // needs approval, the method stops before calling the service.
        var approvalGate = CreateWizardImportApprovalGate();
        if (approvalGate.RequiresApprovalForCandidate(SelectedCandidate.Name))
        {
            StatusMessage = "Check local wizard import approval before importing the captured package.";
            return;
        }

        // Decided before the await. The wizard approval is cleared only if the imported package is
        // the staged wizard export, so importing another package leaves a pending wizard approval
        // in place.
        var clearWizardApproval = approvalGate.MatchesCandidate(SelectedCandidate.Name);
        var result = await memoryPackageService.ImportPackageAsync(SelectedCandidate.Name, clock.UtcNow()).ConfigureAwait(true);
        if (clearWizardApproval)
        {
            WizardImportApprovalChecked = false;
        }

        await ApplyRegistryAndPortableCopyPlansAsync(result.Registry).ConfigureAwait(true);
        StatusMessage = result.Message;
        await RefreshScanOnlyAsync().ConfigureAwait(true);
        await RefreshSelectedProfileWorkspaceAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Processes every intake package in one service call once the gate allows it. The wizard
    /// approval is then cleared whatever the outcome, and the imported and blocked counts are
    /// recorded.
    /// </summary>
    public async Task ProcessIntakeAsync()
    {
        var approvalGate = CreateWizardImportApprovalGate();
        if (approvalGate.RequiresApprovalForProcessIntake())
        {
            StatusMessage = "Check local wizard import approval before processing intake packages.";
            return;
        }

        var result = await memoryPackageService.ProcessIntakeAsync(clock.UtcNow()).ConfigureAwait(true);
        WizardImportApprovalChecked = false;
        LastIntakeProcessImportedCount = result.ImportedCount;
        LastIntakeProcessBlockedCount = result.BlockedCount;
        await ApplyRegistryAndPortableCopyPlansAsync(result.Registry).ConfigureAwait(true);
        await RefreshScanOnlyAsync().ConfigureAwait(true);
        await RefreshSelectedProfileWorkspaceAsync().ConfigureAwait(true);
        // The status message is set after the reloads here, whereas ImportSelectedAsync sets it
        // before rescanning. Neither reload writes StatusMessage, so the order does not change the
        // visible text.
        StatusMessage = result.Message;
    }

    /// <summary>
    /// Loads without shared memory by passing an empty memory root id through LoadSelectedAsync.
    /// </summary>
    public async Task LoadSelectedIsolatedAsync()
    {
        await LoadSelectedAsync(useSharedLongTermMemory: false).ConfigureAwait(true);
    }

    public async Task LoadSelectedSharedAsync()
    {
        await LoadSelectedAsync(useSharedLongTermMemory: true).ConfigureAwait(true);
    }

    /// <summary>
    /// Needs a selected profile and the export approval. The flag passed to the service is
    /// therefore always true, and the flag is reset afterward.
    /// </summary>
    public async Task ExportSelectedProfileAsync()
    {
        if (SelectedProfile is null)
        {
            StatusMessage = "Select an imported .solvelia profile before creating a profile export.";
            return;
        }

        if (!ExportApprovalChecked)
        {
            StatusMessage = "Check local export approval before creating a portable .solvelia package.";
            return;
        }

        var result = await memoryPackageService.ExportProfilePackageAsync(SelectedProfile.ProfileId, clock.UtcNow(), ExportApprovalChecked).ConfigureAwait(true);
        ExportApprovalChecked = false;
        await ApplyRegistryAndPortableCopyPlansAsync(result.Registry).ConfigureAwait(true);
        StatusMessage = result.Message;
        await RefreshSelectedProfileWorkspaceAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Shares ExportApprovalChecked with profile export, so one approval covers only one export of
    /// either kind.
    /// </summary>
    public async Task ExportSelectedWikiDocsAsync()
    {
        if (SelectedLongTermMemoryRoot is null)
        {
            StatusMessage = "Select an LLM Wiki docs root before creating a wiki docs backup.";
            return;
        }

        if (!ExportApprovalChecked)
        {
            StatusMessage = "Check local export approval before creating a portable wiki docs backup.";
            return;
        }

        var result = await memoryPackageService.ExportWikiDocsAsync(SelectedLongTermMemoryRoot.MemoryRootId, clock.UtcNow(), ExportApprovalChecked).ConfigureAwait(true);
        ExportApprovalChecked = false;
        await ApplyRegistryAndPortableCopyPlansAsync(result.Registry).ConfigureAwait(true);
        StatusMessage = result.Message;
        await RefreshSelectedProfileWorkspaceAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Read-only, so no approval is needed. On a non-success outcome only the message changes and
    /// the editor keeps its previous text.
    /// </summary>
    public async Task ReadSelectedProfileFileAsync()
    {
        if (SelectedProfile is null || SelectedProfileFile is null)
        {
            StatusMessage = "Select an imported profile file before reading memory.";
            return;
        }

        var result = await memoryPackageService.ReadProfileFileAsync(
            SelectedProfile.ProfileId,
            SelectedProfileFile.RelativePath,
            clock.UtcNow()).ConfigureAwait(true);
        StatusMessage = result.Message;
        if (result.Outcome == SolveliaMemoryPackageOutcome.Success)
        {
            MemoryProfileFileContent = result.Content;
        }
    }

    /// <summary>
    /// Sends the current editor text for the selected file. It requires the memory approval, which
    /// is always true when passed, and clears the approval afterward.
    /// </summary>
    public async Task SaveSelectedProfileFileAsync()
    {
        if (SelectedProfile is null || SelectedProfileFile is null)
        {
            StatusMessage = "Select an imported profile file before saving memory.";
            return;
        }

        if (!MemoryProfileApprovalChecked)
        {
            StatusMessage = "Check local memory approval before changing the profile file.";
            return;
        }

        var result = await memoryPackageService.SaveProfileFileAsync(
            SelectedProfile.ProfileId,
            SelectedProfileFile.RelativePath,
            MemoryProfileFileContent,
            clock.UtcNow(),
            MemoryProfileApprovalChecked).ConfigureAwait(true);
        // The approval is reset even when the service reports failure, so a retry needs a fresh
        // check.
        MemoryProfileApprovalChecked = false;
        await ApplyRegistryAndPortableCopyPlansAsync(result.Registry).ConfigureAwait(true);
        StatusMessage = result.Message;
        await RefreshSelectedProfileWorkspaceAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Snapshots the whole selected profile, not one file, so only a profile selection is required.
    /// </summary>
    public async Task CreateProfileSnapshotAsync()
    {
        if (SelectedProfile is null)
        {
            StatusMessage = "Select an imported profile before creating a snapshot.";
            return;
        }

        if (!MemoryProfileApprovalChecked)
        {
            StatusMessage = "Check local memory approval before creating a profile snapshot.";
            return;
        }

        var result = await memoryPackageService.CreateProfileSnapshotAsync(
            SelectedProfile.ProfileId,
            clock.UtcNow(),
            MemoryProfileApprovalChecked).ConfigureAwait(true);
        MemoryProfileApprovalChecked = false;
        await ApplyRegistryAndPortableCopyPlansAsync(result.Registry).ConfigureAwait(true);
        StatusMessage = result.Message;
        await RefreshSelectedProfileWorkspaceAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Restores the selected snapshot into the selected profile under the same one-use memory
    /// approval as save and snapshot.
    /// </summary>
    public async Task RollbackProfileSnapshotAsync()
    {
        if (SelectedProfile is null || SelectedProfileSnapshot is null)
        {
            StatusMessage = "Select an imported profile and snapshot before rollback.";
            return;
        }

        if (!MemoryProfileApprovalChecked)
        {
            StatusMessage = "Check local memory approval before restoring a snapshot.";
            return;
        }

        var result = await memoryPackageService.RollbackProfileSnapshotAsync(
            SelectedProfile.ProfileId,
            SelectedProfileSnapshot.SnapshotId,
            clock.UtcNow(),
            MemoryProfileApprovalChecked).ConfigureAwait(true);
        MemoryProfileApprovalChecked = false;
        await ApplyRegistryAndPortableCopyPlansAsync(result.Registry).ConfigureAwait(true);
        StatusMessage = result.Message;
        // Blanks the editor after rollback so no text from before the restore stays open for a
        // later save. The workspace reload then repicks the file and snapshot.
        MemoryProfileFileContent = string.Empty;
        await RefreshSelectedProfileWorkspaceAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Shared body of both load commands. It sends the shared root id only when
    /// useSharedLongTermMemory is true, and it always sends the normalized app instance id.
    /// </summary>
    private async Task LoadSelectedAsync(bool useSharedLongTermMemory)
    {
        if (SelectedProfile is null)
        {
            StatusMessage = "Select an imported .solvelia profile before loading memory.";
            return;
        }

        var memoryRootId = useSharedLongTermMemory ? SharedWikiRootId : string.Empty;
        var normalizedAppInstanceId = appInstanceContext.NormalizeAppInstanceId(CurrentAppInstanceId);
        // Assigning through the property also writes the normalized id back into the app instance
        // context before the load call.
        CurrentAppInstanceId = normalizedAppInstanceId;
        var result = await memoryPackageService.LoadProfileAsync(
            SelectedProfile.ProfileId,
            clock.UtcNow(),
            memoryRootId,
            useSharedLongTermMemory: useSharedLongTermMemory,
            appInstanceId: normalizedAppInstanceId).ConfigureAwait(true);
        await ApplyRegistryAndPortableCopyPlansAsync(result.Registry).ConfigureAwait(true);
        StatusMessage = result.Message;
        await RefreshSelectedProfileWorkspaceAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Rescans intake only. The registry, plans and workspace are left as they are.
    /// </summary>
    private async Task RefreshScanOnlyAsync()
    {
        var scan = await memoryPackageService.ScanPackagesAsync(clock.UtcNow()).ConfigureAwait(true);
        ApplyScan(scan);
    }

    /// <summary>
    /// Captures the four wizard values at call time. The gate reflects the state when the command
    /// started, not changes made during the awaits that follow.
    /// </summary>
    private SolveliaWizardImportApprovalGate CreateWizardImportApprovalGate()
    {
        return new SolveliaWizardImportApprovalGate(
            WizardStagedExportFileName,
            WizardExportCaptured,
            WizardStagedExportReadyForImportApproval,
            WizardImportApprovalChecked);
    }

    /// <summary>
    /// Copies the preview's readiness, message and findings into the wizard fields. When the
    /// preview names a candidate, its size, hash and selection take priority over the capture
    /// result's values.
    /// </summary>
    private void ApplyWizardPreview(SolveliaMemoryPackagePreviewResult preview)
    {
        WizardStagedExportReadyForImportApproval = preview.ReadyForImportApproval;
        WizardStagedExportValidationStatus = preview.Message;
        WizardStagedExportFindings.Clear();
        foreach (var finding in preview.Findings)
        {
            WizardStagedExportFindings.Add(finding);
        }

        if (preview.Candidate is not null)
        {
            WizardStagedExportSizeBytes = preview.Candidate.SizeBytes;
            WizardStagedExportSha256 = preview.Candidate.Sha256;
            // If the preview candidate's name is not in Candidates, this sets SelectedCandidate to
            // null.
            SelectedCandidate = Candidates.FirstOrDefault(candidate => string.Equals(candidate.Name, preview.Candidate.Name, StringComparison.OrdinalIgnoreCase));
        }

        WizardStatus = preview.ReadyForImportApproval
            ? "Wizard export captured and validated locally. Import remains a separate local action after review."
            : "Wizard export captured but blocked by local package validation. Review findings before import.";
    }

    /// <summary>
    /// Also clears any wizard import approval, so the user must re-approve after every new preview
    /// or failure.
    /// </summary>
    private void ClearWizardPreview(string status)
    {
        WizardStagedExportReadyForImportApproval = false;
        WizardImportApprovalChecked = false;
        WizardStagedExportValidationStatus = status;
        WizardStagedExportFindings.Clear();
    }

    /// <summary>
    /// Reloads the files and snapshots of SelectedProfile. The current file path and snapshot id
    /// are captured first so the same entries can be reselected after the lists are rebuilt.
    /// </summary>
    private async Task RefreshSelectedProfileWorkspaceAsync()
    {
        var currentFilePath = SelectedProfileFile?.RelativePath;
        var currentSnapshotId = SelectedProfileSnapshot?.SnapshotId;
        ProfileFiles.Clear();
        ProfileSnapshots.Clear();
        ProfileFileCount = 0;
        ProfileSnapshotCount = 0;

        // With no profile, the selections are cleared. The explicit empty assignments cover the
        // case where the selections were already null and the setters would not run their
        // mirroring.
        if (SelectedProfile is null)
        {
            SelectedProfileFile = null;
            SelectedProfileSnapshot = null;
            SelectedProfileFilePath = string.Empty;
            SelectedSnapshotId = string.Empty;
            return;
        }

        var files = await memoryPackageService.ListProfileFilesAsync(SelectedProfile.ProfileId, clock.UtcNow()).ConfigureAwait(true);
        foreach (var file in files)
        {
            ProfileFiles.Add(file);
        }

        var snapshots = await memoryPackageService.ListProfileSnapshotsAsync(SelectedProfile.ProfileId, clock.UtcNow()).ConfigureAwait(true);
        foreach (var snapshot in snapshots)
        {
            ProfileSnapshots.Add(snapshot);
        }

        ProfileFileCount = ProfileFiles.Count;
        ProfileSnapshotCount = ProfileSnapshots.Count;
        // Reselection order: the previous path, then the required persona file, then the first
        // file, or null when the list is empty. For example, if a saved file vanished, the persona
        // file is chosen. If the chosen entry differs from the old one, the setter also blanks the
        // editor.
        SelectedProfileFile = ProfileFiles.FirstOrDefault(file => string.Equals(file.RelativePath, currentFilePath, StringComparison.OrdinalIgnoreCase))
            ?? ProfileFiles.FirstOrDefault(file => string.Equals(file.RelativePath, RequiredPersonaFilePath, StringComparison.OrdinalIgnoreCase))
            ?? ProfileFiles.FirstOrDefault();
        SelectedProfileSnapshot = ProfileSnapshots.FirstOrDefault(snapshot => string.Equals(snapshot.SnapshotId, currentSnapshotId, StringComparison.OrdinalIgnoreCase))
            ?? ProfileSnapshots.FirstOrDefault();
    }

    /// <summary>
    /// Refills Candidates from a scan and restores the previous selection by case-insensitive name.
    /// If that name is gone, or nothing was selected, the selection becomes null.
    /// </summary>
    private void ApplyScan(SolveliaMemoryPackageScanResult scan)
    {
        var selectedName = SelectedCandidate?.Name;
        Candidates.Clear();
        foreach (var candidate in scan.Candidates)
        {
            Candidates.Add(candidate);
        }

        // Ready and blocked counts always add up to the candidate count. For example, 5 candidates
        // with 3 ready give 3 and 2.
        ReadyPackageCount = scan.Candidates.Count(candidate => candidate.ReadyForValidation);
        BlockedPackageCount = scan.Candidates.Count(candidate => !candidate.ReadyForValidation);
        SelectedCandidate = Candidates.FirstOrDefault(candidate => string.Equals(candidate.Name, selectedName, StringComparison.OrdinalIgnoreCase));
    }

    private void ApplyAgentFileHandoffStatus(SolveliaAgentFileHandoffDistributionStatus status)
    {
        AgentFileHandoffWorkspaceFound = status.WorkspaceFound;
        AgentFileHandoffWorkspaceRoot = status.WorkspaceRoot;
        AgentFileHandoffContentDirectory = status.ContentDirectory;
        AgentFileHandoffImprovementDirectory = status.ImprovementDirectory;
        AgentFileHandoffContentActiveCount = status.ContentActiveNonReadmeCount;
        AgentFileHandoffImprovementActiveCount = status.ImprovementActiveNonReadmeCount;
        AgentFileHandoffTotalActiveCount = status.TotalActiveNonReadmeCount;
        // Nullable declared counts are formatted with the invariant culture. For example, 12 shows
        // as "12" and a missing count shows as "Not found".
        AgentFileHandoffContentReadmeDeclaredCount = status.ContentReadmeDeclaredActiveCount?.ToString(CultureInfo.InvariantCulture) ?? "Not found";
        AgentFileHandoffImprovementReadmeDeclaredCount = status.ImprovementReadmeDeclaredActiveCount?.ToString(CultureInfo.InvariantCulture) ?? "Not found";
        AgentFileHandoffReadmeCountMismatch = status.HasReadmeCountMismatch;
        AgentFileHandoffActiveBucketsClear = status.ActiveBucketsClear;
        AgentFileHandoffStatus = status.Status;
        AgentFileHandoffNextAction = status.NextAction;
        AgentFileHandoffEvidenceSummary = status.EvidenceSummary;
        AgentFileHandoffEvidenceCheckCount = status.EvidenceCheckCount;
        AgentFileHandoffEvidenceCheckPassedCount = status.EvidenceCheckPassedCount;
        AgentFileHandoffRequiredEvidencePresent = status.RequiredEvidencePresent;

        AgentFileHandoffEvidenceChecks.Clear();
        foreach (var evidenceCheck in status.EvidenceChecks)
        {
            AgentFileHandoffEvidenceChecks.Add(evidenceCheck);
        }

        AgentFileHandoffActiveFiles.Clear();
        foreach (var activeFile in status.ActiveFiles)
        {
            AgentFileHandoffActiveFiles.Add(activeFile);
        }
    }

    /// <summary>
    /// Replaces the four registry lists and their counts. It keeps the profile and memory root
    /// selections where possible, but it does not reload profile files, which callers do afterward.
    /// </summary>
    private void ApplyRegistry(SolveliaMemoryProfileRegistryDocument registry)
    {
        var selectedProfileId = SelectedProfile?.ProfileId;
        var selectedMemoryRootId = SelectedLongTermMemoryRoot?.MemoryRootId;
        Profiles.Clear();
        foreach (var profile in registry.Profiles)
        {
            Profiles.Add(profile);
        }

        LongTermMemoryRoots.Clear();
        foreach (var root in registry.LongTermMemoryRoots)
        {
            LongTermMemoryRoots.Add(root);
        }

        LoadSessions.Clear();
        foreach (var session in registry.LoadSessions)
        {
            LoadSessions.Add(session);
        }

        Exports.Clear();
        foreach (var export in registry.Exports)
        {
            Exports.Add(export);
        }

        ProfileCount = registry.Profiles.Count;
        WikiRootCount = registry.LongTermMemoryRoots.Count;
        LoadSessionCount = registry.LoadSessions.Count;
        ExportCount = registry.Exports.Count;
        // Profile fallback order: the previous selection, then the registry's last loaded profile,
        // then the first profile. An empty registry gives null.
        SelectedProfile = Profiles.FirstOrDefault(profile => string.Equals(profile.ProfileId, selectedProfileId, StringComparison.OrdinalIgnoreCase))
            ?? Profiles.FirstOrDefault(profile => string.Equals(profile.ProfileId, registry.LastLoadedProfileId, StringComparison.OrdinalIgnoreCase))
            ?? Profiles.FirstOrDefault();
        SelectedLongTermMemoryRoot = LongTermMemoryRoots.FirstOrDefault(root => string.Equals(root.MemoryRootId, selectedMemoryRootId, StringComparison.OrdinalIgnoreCase))
            ?? LongTermMemoryRoots.FirstOrDefault();
    }

    /// <summary>
    /// The plans come from a separate service call, not from the registry argument. They are
    /// fetched after the registry is applied, on every path that changes the registry.
    /// </summary>
    private async Task ApplyRegistryAndPortableCopyPlansAsync(SolveliaMemoryProfileRegistryDocument registry)
    {
        ApplyRegistry(registry);
        var plans = await memoryPackageService.ListLoadSessionPortableCopyPlansAsync().ConfigureAwait(true);
        ApplyPortableCopyPlans(plans);
    }

    /// <summary>
    /// Plan fallback order: the previously selected load session, then a plan current for this app
    /// instance, then any current plan, then the first plan. For example, when the old session is
    /// gone, another instance's current plan is picked only if none matches this instance.
    /// </summary>
    private void ApplyPortableCopyPlans(IReadOnlyList<SolveliaMemoryLoadSessionPortableCopyPlan> plans)
    {
        var selectedLoadSessionId = SelectedPortableCopyPlan?.LoadSessionId;
        PortableCopyPlans.Clear();
        foreach (var plan in plans)
        {
            PortableCopyPlans.Add(plan);
        }

        PortableCopyPlanCount = PortableCopyPlans.Count;
        SelectedPortableCopyPlan = PortableCopyPlans.FirstOrDefault(plan => string.Equals(plan.LoadSessionId, selectedLoadSessionId, StringComparison.OrdinalIgnoreCase))
            ?? PortableCopyPlans.FirstOrDefault(plan => string.Equals(plan.AppInstanceId, CurrentAppInstanceId, StringComparison.OrdinalIgnoreCase)
                                                        && plan.IsCurrentForAppInstance)
            ?? PortableCopyPlans.FirstOrDefault(plan => plan.IsCurrentForAppInstance)
            ?? PortableCopyPlans.FirstOrDefault();
    }

    /// <summary>
    /// Sorts case-insensitively by group, then by path. For example, group "a" comes before group
    /// "B", and equal groups are ordered by path.
    /// </summary>
    private void ApplyPackageFileRequirements(SolveliaMemoryPackageBoundary boundary)
    {
        PackageFileRequirements.Clear();
        foreach (var requirement in boundary.PackageFileRequirements
                     .OrderBy(requirement => requirement.Group, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(requirement => requirement.Path, StringComparer.OrdinalIgnoreCase))
        {
            PackageFileRequirements.Add(requirement);
        }
    }
}
