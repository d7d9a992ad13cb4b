/*
 * Holds fixed text, links, file names and paths that describe how endpoint plugins are found,
 * authored, validated, packaged and submitted, with no methods and no mutable state. Several
 * sentences are joined at compile time from other constants, so editing one constant can change
 * others. The absolute links are parsed into Uri objects once, when the type initializes. Two
 * read-only lists gather constants and inline literals: one of prompt signal strings and one of
 * evidence target identifiers. An edit to a constant reaches both lists wherever it is referenced,
 * but the inline literals in the lists must be edited directly.
 */
namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Static, so it is never instantiated; every member is either a compile-time constant or a static
/// readonly value fixed at type initialization.
/// </summary>
public static class EndpointPluginDeveloperResourcesPolicy
{
    /// <summary>
    /// Same sentence as the next constant apart from its closing noun phrase. Only this one feeds
    /// the search scope summary and the prompt signal list, so editing the plugin names here does
    /// not update the next constant.
    /// </summary>
    public const string CurrentSelectableEndpointPluginSummary = "DorteRio.com and MemoryEndpoints.com are the current selectable endpoint plugins.";

    public const string CurrentSelectableNonCorePluginSummary = "DorteRio.com and MemoryEndpoints.com are the current selectable non-core plugins.";

    /// <summary>
    /// Joined at compile time, so the value is the whole of CurrentSelectableEndpointPluginSummary,
    /// then one space, then the scope note.
    /// </summary>
    public const string PluginSearchScopeSummary =
        CurrentSelectableEndpointPluginSummary + " GaldeVos.com is core; blocked plugins stay in the overview.";

    /// <summary>
    /// Base of the guide link; the guide's live evidence target below is this value with "site:" in
    /// front, so changing it changes that target too.
    /// </summary>
    public const string PluginDeveloperGuideUrl = "https://galdevos.example/developers/plugins/";
    public const string PluginCatalogUrl = "https://galdevos.example/endpoint-plugin-catalog.json";
    /// <summary>
    /// The DorteRio.com template; MemoryEndpointsPluginManifestTemplateUrl is its
    /// MemoryEndpoints.com counterpart, and both appear in the prompt signals.
    /// </summary>
    public const string PluginManifestTemplateUrl = "https://galdevos.example/downloads/plugins/dorterio.com.plugin.template.json";
    public const string MemoryEndpointsPluginManifestTemplateUrl = "https://galdevos.example/downloads/plugins/memoryendpoints.com.plugin.template.json";
    /// <summary>
    /// Relative form of the same file named by the next constant; only this relative form goes into
    /// the prompt signals, so both need editing if the README moves.
    /// </summary>
    public const string PluginStarterKitReadmePath = "starter-kit/README.md";
    public const string PluginStarterKitUrl = "https://galdevos.example/downloads/plugins/starter-kit/README.md";
    public const string PluginStarterKitZipFileName = "galdevo-plugin-starter-kit.zip";
    public const string PluginStarterKitZipUrl = "https://galdevos.example/downloads/plugins/galdevo-plugin-starter-kit.zip";
    public const string PluginPublicInstallSchemaUrl = "https://galdevos.example/schemas/galdevo.endpoint-plugin-install.schema.json";
    public const string PluginPublicSubmissionSchemaUrl = "https://galdevos.example/schemas/galdevo.endpoint-plugin-submission.schema.json";
    /// <summary>
    /// Each starter kit schema has a path form and a URL form; the two path constants go into the
    /// prompt signals, while the URL forms get Uri fields below.
    /// </summary>
    public const string PluginStarterKitInstallSchemaPath = "starter-kit/schemas/galdevo.endpoint-plugin-install.schema.json";
    public const string PluginStarterKitInstallSchemaUrl = "https://galdevos.example/downloads/plugins/starter-kit/schemas/galdevo.endpoint-plugin-install.schema.json";
    public const string PluginStarterKitSubmissionSchemaPath = "starter-kit/schemas/galdevo.endpoint-plugin-submission.schema.json";
    public const string PluginStarterKitSubmissionSchemaUrl = "https://galdevos.example/downloads/plugins/starter-kit/schemas/galdevo.endpoint-plugin-submission.schema.json";
    /// <summary>
    /// Holds only the command and its draft option, with no schema or data arguments, so it is not
    /// a complete validation call by itself.
    /// </summary>
    public const string PluginStarterKitSchemaValidationCommand = "npx --yes ajv-cli@5 validate --spec=draft2020";
    public const string PluginProposedManifestTemplateFileName = "proposed-endpoint.plugin.template.json";
    public const string PluginProposedManifestTemplateUrl = "https://galdevos.example/downloads/plugins/starter-kit/proposed-endpoint.plugin.template.json";
    public const string PluginProposedSubmissionTemplateFileName = "proposed-endpoint-submission.template.json";
    public const string PluginProposedSubmissionTemplateUrl = "https://galdevos.example/downloads/plugins/starter-kit/proposed-endpoint-submission.template.json";
    public const string PluginValidationChecklistFileName = "validation-checklist.md";
    public const string PluginValidationChecklistUrl = "https://galdevos.example/downloads/plugins/starter-kit/validation-checklist.md";
    public const string PluginSubmissionTemplateFileName = "galdevo-plugin-submission-template.json";
    public const string PluginSubmissionTemplateUrl = "https://galdevos.example/downloads/plugins/galdevo-plugin-submission-template.json";
    public const string PluginSubmissionProcessFileName = "endpoint-plugin-submission.json";
    public const string PluginSubmissionProcessUrl = "https://galdevos.example/.well-known/endpoint-plugin-submission.json";
    /// <summary>
    /// Verbatim string, so the backslashes are literal and the environment variable token stays
    /// unexpanded in the constant; it names only one plugin's manifest file.
    /// </summary>
    public const string PluginLocalInstallPath = @"%LOCALAPPDATA%\GaldeVo\Connect\Plugins\dorterio.com.plugin.json";
    public const string GaldeVosTopNavigationSignal =
        "GaldeVos.com top menu: Overview, How it works, Try safely, Download, Docs, Developers, Security, FAQ";
    /// <summary>
    /// Paired with the previous signal: that one lists the menu buttons, this one limits the
    /// expected change to the button strip; the guide help text repeats the same limit.
    /// </summary>
    public const string GaldeVosTopNavigationScopeSignal =
        "GaldeVos.com top menu button strip only; keep logo, location, and site-name area unchanged.";
    public const string GaldeVosTopNavigationEvidenceTarget = "site:GaldeVos.com.TopNavigationButtons";
    /// <summary>
    /// The six-file packet named here is spelled out in the two review packet constants below; the
    /// step order is text only, and nothing in this class enforces it.
    /// </summary>
    public const string PluginAuthoringWorkflowSignal =
        "Plugin authoring workflow: create proposed manifest, create proposed submission, validate install and submission schemas, assemble the six-file review packet, then submit through endpoint-plugin-submission.json.";
    public const string PluginPublicResourceAvailabilitySignal =
        "Public plugin resources: guide, starter kit ZIP, README, manifest template, proposed manifest, submission templates, validation checklist, schema copies, and submission process are reachable from GaldeVos.com Developers.";
    /// <summary>
    /// Joined at compile time from pieces. The seven paths match, in order, the guide, catalog,
    /// submission process, starter kit README, starter kit ZIP and the two public schema URLs.
    /// These are also the seven URLs that get live "site:" evidence targets below, so a moved
    /// resource needs an edit in all three places.
    /// </summary>
    public const string PluginLiveDeploymentVerificationSignal =
        "Live deployment verification: "
        + "/developers/plugins/, "
        + "/endpoint-plugin-catalog.json, "
        + "/.well-known/endpoint-plugin-submission.json, "
        + "/downloads/plugins/starter-kit/README.md, "
        + "/downloads/plugins/galdevo-plugin-starter-kit.zip, "
        + "/schemas/galdevo.endpoint-plugin-install.schema.json, and "
        + "/schemas/galdevo.endpoint-plugin-submission.schema.json"
        + " must return current plugin-authoring content; 404, generic Developers page, text/html ZIP, stale phase text, or missing "
        + "DorteRio.com and MemoryEndpoints.com"
        + " catalog entries fails functionality.";
    /// <summary>
    /// The boundary exists here only as text for the prompt signal list; this class holds no logic
    /// that applies it.
    /// </summary>
    public const string PluginRuntimeAuthorityBoundarySignal =
        "Plugin search, selection, guide links, and developer resources grant no runtime authority by themselves; accepted DorteRio.com and MemoryEndpoints.com separate installs create only their plugin-specific consent and Settings boundaries, with owner settings and authentication still required.";
    /// <summary>
    /// Names the platform credential store as the place for the workspace key; like the other
    /// signal strings, it is descriptive text carried into the prompt signal list.
    /// </summary>
    public const string MemoryEndpointsPluginBoundarySignal =
        "MemoryEndpoints.com plugin search and install create a plugin-owned memory Settings tab; public-safe save/search still require owner enablement and a workspace key stored in current-user Windows Credential Manager.";
    /// <summary>
    /// These two targets put a dotted name after the prefix rather than a URL; both appear in the
    /// evidence target list.
    /// </summary>
    public const string PluginAuthoringWorkflowEvidenceTarget = "site:GaldeVos.com.PluginAuthoringWorkflow";
    public const string PluginResourceDownloadEvidenceTarget = "site:GaldeVos.com.PluginResourceDownloads";
    /// <summary>
    /// Each live target is "site:" followed by a whole absolute URL constant, scheme included,
    /// unlike the dotted site targets above.
    /// </summary>
    public const string PluginDeveloperGuideLiveEvidenceTarget = "site:" + PluginDeveloperGuideUrl;
    public const string PluginCatalogLiveEvidenceTarget = "site:" + PluginCatalogUrl;
    public const string PluginSubmissionProcessLiveEvidenceTarget = "site:" + PluginSubmissionProcessUrl;
    public const string PluginStarterKitReadmeLiveEvidenceTarget = "site:" + PluginStarterKitUrl;
    public const string PluginStarterKitZipLiveEvidenceTarget = "site:" + PluginStarterKitZipUrl;
    public const string PluginPublicInstallSchemaLiveEvidenceTarget = "site:" + PluginPublicInstallSchemaUrl;
    public const string PluginPublicSubmissionSchemaLiveEvidenceTarget = "site:" + PluginPublicSubmissionSchemaUrl;
    /// <summary>
    /// The only target with the report: prefix, and it is not derived from a URL.
    /// </summary>
    public const string PluginLiveVerifierReportEvidenceTarget = "report:GaldeVos.com.PluginAuthoringLiveVerifier";
    /// <summary>
    /// The {pluginId} markers are literal text, not interpolation, because this is a plain const
    /// string; whoever shows it must substitute an id. For an id x, {pluginId}.plugin.json becomes
    /// x.plugin.json.
    /// </summary>
    public const string PluginReviewPacketAssemblySignal =
        "Review packet assembly: {pluginId}-review-packet contains {pluginId}.plugin.json, {pluginId}-submission.json, "
        + "{pluginId}-schema-validation.txt, {pluginId}-connect-evidence.md, {pluginId}-privacy-boundary.md, and {pluginId}-threat-model.md.";
    public const string PluginReviewPacketAssemblyEvidenceTarget = "site:GaldeVos.com.PluginReviewPacketAssembly";
    /// <summary>
    /// Uses the automation: prefix, unlike the site: target above it; this one sits in the middle
    /// of the evidence target list, while the site one closes it.
    /// </summary>
    public const string PluginReviewPacketAssemblySettingsEvidenceTarget = "automation:GaldeVo.Settings.PluginDeveloperResources.ReviewPacketAssembly";
    /// <summary>
    /// Lists the same six file names as PluginReviewPacketAssemblySignal, in the same order, and
    /// adds the exactly-six and redaction wording. The two must be edited together, and the count
    /// also appears as six-file in the workflow signal and the guide help text.
    /// </summary>
    public const string PluginReviewPacketAssemblySummary =
        "Review packet: create {pluginId}-review-packet with exactly six redacted files: {pluginId}.plugin.json, "
        + "{pluginId}-submission.json, {pluginId}-schema-validation.txt, {pluginId}-connect-evidence.md, "
        + "{pluginId}-privacy-boundary.md, and {pluginId}-threat-model.md.";
    /// <summary>
    /// Help text for the guide action; its six-file packet wording ties it to the review packet
    /// constants above.
    /// </summary>
    public const string PluginDeveloperGuideHelpText =
        "Opens the Developers path on GaldeVos.com; verify the top menu button strip while keeping logo/location/site-name unchanged, "
        + "bundled schema copies, copy-paste JSON Schema validation commands, the end-to-end authoring workflow, "
        + "and the six-file review packet assembly.";
    public const string PluginDeveloperResourcesSummary =
        "Build plugins from the GaldeVos.com guide, starter kit ZIP, README, templates, bundled schema copies, validation checklist, review packet assembly, and submission process; validate the proposed manifest and submission before installing the manifest locally for Connect intake review.";

    /// <summary>
    /// Parsed once during type initialization. UriKind.Absolute makes the constructor throw
    /// UriFormatException for a relative or malformed constant, which would surface as a
    /// TypeInitializationException the first time the class is used. Each URL constant above has
    /// exactly one Uri field here.
    /// </summary>
    public static readonly Uri PluginDeveloperGuideUri = new(PluginDeveloperGuideUrl, UriKind.Absolute);
    public static readonly Uri PluginCatalogUri = new(PluginCatalogUrl, UriKind.Absolute);
    public static readonly Uri PluginManifestTemplateUri = new(PluginManifestTemplateUrl, UriKind.Absolute);
    public static readonly Uri MemoryEndpointsPluginManifestTemplateUri = new(MemoryEndpointsPluginManifestTemplateUrl, UriKind.Absolute);
    public static readonly Uri PluginStarterKitUri = new(PluginStarterKitUrl, UriKind.Absolute);
    public static readonly Uri PluginStarterKitZipUri = new(PluginStarterKitZipUrl, UriKind.Absolute);
    public static readonly Uri PluginPublicInstallSchemaUri = new(PluginPublicInstallSchemaUrl, UriKind.Absolute);
    public static readonly Uri PluginPublicSubmissionSchemaUri = new(PluginPublicSubmissionSchemaUrl, UriKind.Absolute);
    public static readonly Uri PluginStarterKitInstallSchemaUri = new(PluginStarterKitInstallSchemaUrl, UriKind.Absolute);
    public static readonly Uri PluginStarterKitSubmissionSchemaUri = new(PluginStarterKitSubmissionSchemaUrl, UriKind.Absolute);
    public static readonly Uri PluginProposedManifestTemplateUri = new(PluginProposedManifestTemplateUrl, UriKind.Absolute);
    public static readonly Uri PluginProposedSubmissionTemplateUri = new(PluginProposedSubmissionTemplateUrl, UriKind.Absolute);
    public static readonly Uri PluginValidationChecklistUri = new(PluginValidationChecklistUrl, UriKind.Absolute);
    public static readonly Uri PluginSubmissionTemplateUri = new(PluginSubmissionTemplateUrl, UriKind.Absolute);
    public static readonly Uri PluginSubmissionProcessUri = new(PluginSubmissionProcessUrl, UriKind.Absolute);

    /// <summary>
    /// Built once at type initialization from a collection expression; every entry is a const, so
    /// field declaration order does not matter. It mixes full sentences, absolute URLs, relative
    /// paths and bare file names. "Refresh plugins" and the two installed manifest file names are
    /// inline literals with no constant, so they must be edited here directly.
    /// </summary>
    public static readonly IReadOnlyList<string> PluginDeveloperPromptSignals =
    [
        "Refresh plugins",
        CurrentSelectableEndpointPluginSummary,
        PluginDeveloperGuideUrl,
        PluginCatalogUrl,
        PluginManifestTemplateUrl,
        MemoryEndpointsPluginManifestTemplateUrl,
        PluginSubmissionProcessUrl,
        PluginPublicInstallSchemaUrl,
        PluginPublicSubmissionSchemaUrl,
        GaldeVosTopNavigationSignal,
        GaldeVosTopNavigationScopeSignal,
        PluginStarterKitZipFileName,
        PluginStarterKitReadmePath,
        PluginStarterKitInstallSchemaPath,
        PluginStarterKitSubmissionSchemaPath,
        PluginStarterKitSchemaValidationCommand,
        "dorterio.com.plugin.json",
        "memoryendpoints.com.plugin.json",
        PluginProposedManifestTemplateFileName,
        PluginProposedSubmissionTemplateFileName,
        PluginValidationChecklistFileName,
        PluginSubmissionTemplateFileName,
        PluginSubmissionProcessFileName,
        PluginAuthoringWorkflowSignal,
        PluginPublicResourceAvailabilitySignal,
        PluginLiveDeploymentVerificationSignal,
        PluginRuntimeAuthorityBoundarySignal,
        MemoryEndpointsPluginBoundarySignal,
        PluginReviewPacketAssemblySignal,
        PluginReviewPacketAssemblySummary
    ];

    /// <summary>
    /// Each entry is a kind prefix (route:, automation:, site: or report:) followed by a name. The
    /// site entry for the top navigation buttons repeats the value of
    /// GaldeVosTopNavigationEvidenceTarget as a literal instead of referencing it, so changing that
    /// constant's value leaves this entry unchanged.
    /// </summary>
    public static readonly IReadOnlyList<string> PluginDeveloperEvidenceTargets =
    [
        "route:Settings",
        "automation:GaldeVo.Settings.Plugins.RefreshCatalog",
        "automation:GaldeVo.Settings.Plugins.CatalogStatus",
        "automation:GaldeVo.Settings.PluginSearch.Scope",
        "automation:GaldeVo.Settings.PluginDeveloperResources",
        "automation:GaldeVo.Settings.PluginDeveloperResources.OpenGuide",
        "site:GaldeVos.com.TopNavigationButtons",
        PluginAuthoringWorkflowEvidenceTarget,
        PluginResourceDownloadEvidenceTarget,
        PluginDeveloperGuideLiveEvidenceTarget,
        PluginCatalogLiveEvidenceTarget,
        PluginSubmissionProcessLiveEvidenceTarget,
        PluginStarterKitReadmeLiveEvidenceTarget,
        PluginStarterKitZipLiveEvidenceTarget,
        PluginPublicInstallSchemaLiveEvidenceTarget,
        PluginPublicSubmissionSchemaLiveEvidenceTarget,
        PluginLiveVerifierReportEvidenceTarget,
        PluginReviewPacketAssemblySettingsEvidenceTarget,
        "automation:GaldeVo.Settings.PluginDeveloperResources.OpenStarterKitZip",
        "automation:GaldeVo.Settings.PluginDeveloperResources.OpenStarterKit",
        "automation:GaldeVo.Settings.PluginDeveloperResources.OpenManifestTemplate",
        "automation:GaldeVo.Settings.PluginDeveloperResources.OpenStarterKitInstallSchema",
        "automation:GaldeVo.Settings.PluginDeveloperResources.OpenStarterKitSubmissionSchema",
        "automation:GaldeVo.Settings.PluginDeveloperResources.OpenProposedManifestTemplate",
        "automation:GaldeVo.Settings.PluginDeveloperResources.OpenSubmissionTemplate",
        "automation:GaldeVo.Settings.PluginDeveloperResources.OpenProposedSubmissionTemplate",
        "automation:GaldeVo.Settings.PluginDeveloperResources.OpenValidationChecklist",
        "automation:GaldeVo.Settings.PluginDeveloperResources.OpenSubmissionProcess",
        PluginReviewPacketAssemblyEvidenceTarget
    ];
}
