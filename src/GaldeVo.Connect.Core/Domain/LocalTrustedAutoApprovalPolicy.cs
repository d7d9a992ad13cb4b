/*
 * Builds and evaluates the desktop app's local policy for approving automation requests
 * automatically, per app and per app category. Static catalogs of categories and executables carry
 * risk levels, warnings and suggested defaults. Create normalizes user settings into a policy,
 * then builds catalog rows by asking that same policy for decisions. IsAppAutoApproved and
 * IsCategoryAutoApproved apply one ordered chain: unknown input, then inactive, then complete
 * control, then allowlists. CreateInstalledAppRows and ClassifyInstalledApp map discovered
 * executables onto catalog entries or inferred categories, and CreateAuditDetails flattens the
 * effective state into string pairs.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Immutable policy: every flag is read through Settings, so a policy only reflects normalized
/// lists when it was produced by Create.
/// </summary>
[SuppressMessage("Design", "CA1508:Avoid dead conditional code", Justification = "NormalizeCategoryId intentionally handles nullable runtime input from desktop settings and callers.")]
public sealed record LocalTrustedAutoApprovalPolicy
{
    /// <summary>
    /// Fallback category for uncataloged executables; kept private while the categories callers
    /// compare against are public constants.
    /// </summary>
    private const string OtherAppsCategoryId = "other-apps";

    public const string BrowserCategoryId = "browser";
    public const string EmailCategoryId = "email";
    public const string DesktopObservationCategoryId = "desktop-observation";
    public const string TerminalShellCategoryId = "terminal-shell";

    /// <summary>
    /// Evaluates to the same lowercase id used in the app catalog and as a terminal keyword in
    /// InferCategoryId, so both paths agree.
    /// </summary>
    private static readonly string CommandPromptAppId = "cmd" + ".exe";

    /// <summary>
    /// Category ids here are the only ids NormalizeIds keeps for the category allowlist, and every
    /// lookup with First on this list assumes the id exists, so removing an entry such as the
    /// fallback would throw at runtime.
    /// </summary>
    public static IReadOnlyList<LocalTrustedAutoApprovalCategory> CategoryCatalog { get; } =
    [
        Category(
            DesktopObservationCategoryId,
            "Desktop observation",
            "Low",
            "Window counts, bounded waits, and pointer movement do not return titles, paths, prompt text, or file content, but they still reveal that the desktop is active.",
            "Suggested for trusted non-sensitive workstations.",
            true),
        Category(
            BrowserCategoryId,
            "Browsers",
            "Medium",
            "Browsers can read active pages, cookies, downloads, and signed-in web apps. Auto-approve only on a computer where web sessions are non-sensitive.",
            "Suggested for trusted non-sensitive workstations.",
            true),
        Category(
            EmailCategoryId,
            "Email apps",
            "High",
            "Email apps can read, draft, send, forward, and delete messages or attachments. Auto-approve only when mailbox content is intentionally in scope.",
            "Suggested only when this machine is dedicated to automated email workflows.",
            true),
        Category(
            "office-documents",
            "Office and document apps",
            "Medium",
            "Document apps can expose local documents and clipboard content. Review before enabling if customer, legal, or medical files are present.",
            "Manual review unless the workstation stores non-sensitive documents.",
            false),
        Category(
            "developer-tools",
            "Developer tools",
            "High",
            "Developer tools can modify source, secrets, terminals, package managers, and deployment state. Auto-approve only for disposable or isolated workspaces.",
            "Manual review by default.",
            false),
        Category(
            "file-manager",
            "File managers",
            "High",
            "File managers can move, rename, copy, or delete local files. Auto-approval can cause broad data loss if the agent chooses the wrong target.",
            "Manual review by default.",
            false),
        Category(
            TerminalShellCategoryId,
            "Terminal and shell apps",
            "Critical",
            "Terminals can run commands with the user's OS privileges. Auto-approval here is equivalent to trusting the agent with broad local execution.",
            "Manual review strongly recommended.",
            false),
        Category(
            "system-settings",
            "System settings and security tools",
            "Critical",
            "System tools can change startup, firewall, security, account, and update posture. Auto-approval should be limited to disposable test machines.",
            "Manual review strongly recommended.",
            false),
        Category(
            "credential-vault",
            "Password and credential apps",
            "Critical",
            "Credential apps can expose secrets, session tokens, recovery keys, and payment data. Keep manual review unless the machine has no real secrets.",
            "Manual review strongly recommended.",
            false),
        Category(
            OtherAppsCategoryId,
            "Other apps",
            "Medium",
            "Unclassified apps can still expose local data, signed-in sessions, or destructive actions depending on what the app controls. Review before enabling unless the workstation is intentionally non-sensitive.",
            "Manual review unless the app is intentionally in scope.",
            false)
    ];

    /// <summary>
    /// AppId and ProcessName are identical lowercase file names for every entry, which matches what
    /// NormalizeAppId produces; each CategoryId must exist in CategoryCatalog or
    /// CreateInstalledAppRows throws on First.
    /// </summary>
    public static IReadOnlyList<LocalTrustedAutoApprovalApp> AppCatalog { get; } =
    [
        App("msedge.exe", "Microsoft Edge", "msedge.exe", BrowserCategoryId, "Medium", "Browser sessions can expose signed-in web apps, cookies, downloads, and tabs.", true),
        App("chrome.exe", "Google Chrome", "chrome.exe", BrowserCategoryId, "Medium", "Browser sessions can expose signed-in web apps, cookies, downloads, and tabs.", true),
        App("firefox.exe", "Mozilla Firefox", "firefox.exe", BrowserCategoryId, "Medium", "Browser sessions can expose signed-in web apps, cookies, downloads, and tabs.", true),
        App("brave.exe", "Brave", "brave.exe", BrowserCategoryId, "Medium", "Browser sessions can expose signed-in web apps, cookies, downloads, and tabs.", true),
        App("opera.exe", "Opera", "opera.exe", BrowserCategoryId, "Medium", "Browser sessions can expose signed-in web apps, cookies, downloads, and tabs.", true),
        App("opera_gx.exe", "Opera GX", "opera_gx.exe", BrowserCategoryId, "Medium", "Browser sessions can expose signed-in web apps, cookies, downloads, and tabs.", true),
        App("vivaldi.exe", "Vivaldi", "vivaldi.exe", BrowserCategoryId, "Medium", "Browser sessions can expose signed-in web apps, cookies, downloads, and tabs.", true),
        App("arc.exe", "Arc", "arc.exe", BrowserCategoryId, "Medium", "Browser sessions can expose signed-in web apps, cookies, downloads, and tabs.", true),
        App("outlook.exe", "Microsoft Outlook classic", "outlook.exe", EmailCategoryId, "High", "Email automation can read, send, delete, or forward messages and attachments.", true),
        App("olk.exe", "Outlook for Windows", "olk.exe", EmailCategoryId, "High", "Email automation can read, send, delete, or forward messages and attachments.", true),
        App("hxoutlook.exe", "Windows Mail and Calendar", "hxoutlook.exe", EmailCategoryId, "High", "Email automation can read, send, delete, or forward messages and attachments.", true),
        App("thunderbird.exe", "Thunderbird", "thunderbird.exe", EmailCategoryId, "High", "Email automation can read, send, delete, or forward messages and attachments.", true),
        App("mailbird.exe", "Mailbird", "mailbird.exe", EmailCategoryId, "High", "Email automation can read, send, delete, or forward messages and attachments.", true),
        App("mailspring.exe", "Mailspring", "mailspring.exe", EmailCategoryId, "High", "Email automation can read, send, delete, or forward messages and attachments.", true),
        App("emclient.exe", "eM Client", "emclient.exe", EmailCategoryId, "High", "Email automation can read, send, delete, or forward messages and attachments.", true),
        App("explorer.exe", "File Explorer", "explorer.exe", "file-manager", "High", "File-manager automation can move, rename, copy, or delete local files.", false),
        App("code.exe", "Visual Studio Code", "code.exe", "developer-tools", "High", "Developer-tool automation can change source, terminals, extension state, and secrets in workspaces.", false),
        App("powershell.exe", "Windows PowerShell", "powershell.exe", TerminalShellCategoryId, "Critical", "Shell automation can execute arbitrary local commands with the user's privileges.", false),
        App("pwsh.exe", "PowerShell", "pwsh.exe", TerminalShellCategoryId, "Critical", "Shell automation can execute arbitrary local commands with the user's privileges.", false),
        App(CommandPromptAppId, "Command Prompt", CommandPromptAppId, TerminalShellCategoryId, "Critical", "Shell automation can execute arbitrary local commands with the user's privileges.", false)
    ];

    /// <summary>
    /// Resolves to the three categories flagged as suggested (desktop observation, browsers,
    /// email), in catalog order rather than sorted.
    /// </summary>
    public static IReadOnlyList<string> DefaultApprovedCategoryIds { get; } =
        CategoryCatalog
            .Where(static category => category.SuggestedForNonSensitiveMachine)
            .Select(static category => category.CategoryId)
            .ToArray();

    /// <summary>
    /// Resolves to the fifteen browser and email executables flagged as suggested, in catalog
    /// order.
    /// </summary>
    public static IReadOnlyList<string> DefaultApprovedAppIds { get; } =
        AppCatalog
            .Where(static app => app.SuggestedForNonSensitiveMachine)
            .Select(static app => app.AppId)
            .ToArray();

    /// <summary>
    /// Set by Create to true only when no allowlist entry had to be dropped or rewritten.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Settings")]
    public AppSettings Settings { get; init; } = new();

    [Display(Name = "Enabled")]
    public bool IsEnabled => Settings.TrustedAutoApprovalEnabled;

    [Display(Name = "Trusted Machine Acknowledged")]
    public bool TrustedMachineAcknowledged => Settings.TrustedAutoApprovalTrustedMachineAcknowledged;

    [Display(Name = "Complete Control Enabled")]
    public bool CompleteControlEnabled => Settings.TrustedAutoApprovalCompleteControlEnabled;

    /// <summary>
    /// Both the enable switch and the acknowledgement are required; complete control has no effect
    /// while this is false.
    /// </summary>
    [Display(Name = "Active")]
    public bool IsActive => IsEnabled && TrustedMachineAcknowledged;

    /// <summary>
    /// Checks run in priority order, so an enabled but unacknowledged setting reports the
    /// acknowledgement state even if complete control is also on.
    /// </summary>
    [Display(Name = "Status Label")]
    public string StatusLabel => !IsEnabled
        ? "Off"
        : !TrustedMachineAcknowledged
            ? "Acknowledgement Required"
            : CompleteControlEnabled
                ? "Active - Complete Local Control"
                : "Active - Always Approved Apps And Categories";

    /// <summary>
    /// Keyed on the exact StatusLabel strings; changing a label without changing the matching arm
    /// here silently falls through to the default headline.
    /// </summary>
    [Display(Name = "Status Headline")]
    public string StatusHeadline => StatusLabel switch
    {
        "Off" => "Trusted-machine auto approval is off.",
        "Acknowledgement Required" => "Trusted-machine auto approval is waiting for the non-sensitive computer acknowledgement.",
        "Active - Complete Local Control" => "Trusted-machine auto approval is active for all listed app categories.",
        _ => "Trusted-machine auto approval is active for always-approved apps and categories."
    };

    [Display(Name = "Warning Summary")]
    public string WarningSummary =>
        "Use trusted-machine auto approval only on computers where browser sessions, email, files, terminals, and local apps are intentionally non-sensitive. Protected DorteRio requests may use this local policy; no public page, provider API, network message, or .solvelia content can approve itself.";

    [Display(Name = "Boundary Summary")]
    public string BoundarySummary =>
        "Auto approval is local to this desktop app and requires an owner-enabled trusted-machine setting. Authenticated DorteRio requests remain bound to the accepted plugin, local remote-control setting, exact instruction hash, and this policy; unprotected website, provider, credential, and package authority is rejected.";

    [Display(Name = "Category Rows")]
    public IReadOnlyList<LocalTrustedAutoApprovalCategoryRow> CategoryRows { get; init; } = [];

    [Display(Name = "App Rows")]
    public IReadOnlyList<LocalTrustedAutoApprovalAppRow> AppRows { get; init; } = [];

    [Display(Name = "Installed App Rows")]
    public IReadOnlyList<LocalTrustedAutoApprovalInstalledAppRow> InstalledAppRows { get; init; } = [];

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Always the inverse of IsAccepted when built by Create, since both derive from the findings
    /// count.
    /// </summary>
    [Display(Name = "Normalization Applied")]
    public bool NormalizationApplied { get; init; }

    /// <summary>
    /// Copied into the audit details under the "requiredFor" key.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Trusted Machine Auto-Approval Policy";

    /// <summary>
    /// A null settings object is treated as default settings, so callers always get a populated
    /// policy.
    /// </summary>
    public static LocalTrustedAutoApprovalPolicy Create(AppSettings? settings)
    {
        var source = settings ?? new AppSettings();
        // Category ids are filtered against the catalog, so unknown or misspelled ids disappear
        // rather than being kept.
        var approvedCategoryIds = NormalizeIds(source.TrustedAutoApprovalApprovedCategoryIds, CategoryCatalog.Select(static category => category.CategoryId));
        // App ids are not limited to the catalog: any id passing IsSafeAppId survives, allowing
        // approval of executables discovered on the machine.
        var approvedAppIds = NormalizeApprovedAppIds(source.TrustedAutoApprovalApprovedAppIds);
        // The record copy keeps every other setting and swaps in only the cleaned lists.
        var normalizedSettings = source with
        {
            TrustedAutoApprovalApprovedCategoryIds = approvedCategoryIds,
            TrustedAutoApprovalApprovedAppIds = approvedAppIds
        };
        // The policy must exist with normalized settings before the rows are built, because each
        // row's decision is computed by this instance's methods.
        var policy = new LocalTrustedAutoApprovalPolicy
        {
            Settings = normalizedSettings
        };
        // IsConfiguredApproved reflects the saved list, while IsAutoApproved reflects the
        // effective decision, which can differ when the policy is inactive or complete control is
        // on.
        var categoryRows = CategoryCatalog
            .Select(category => new LocalTrustedAutoApprovalCategoryRow
            {
                Category = category,
                IsConfiguredApproved = normalizedSettings.TrustedAutoApprovalApprovedCategoryIds.Contains(category.CategoryId, StringComparer.Ordinal),
                IsAutoApproved = policy.IsCategoryAutoApproved(category.CategoryId).IsAutoApproved,
                ApprovalReason = policy.IsCategoryAutoApproved(category.CategoryId).MatchedBy
            })
            .ToArray();
        // Catalog apps use the same two-flag split; an app can be auto-approved through its
        // category even when it is not in the app list.
        var appRows = AppCatalog
            .Select(app => new LocalTrustedAutoApprovalAppRow
            {
                App = app,
                IsConfiguredApproved = normalizedSettings.TrustedAutoApprovalApprovedAppIds.Contains(app.AppId, StringComparer.Ordinal),
                IsAutoApproved = policy.IsAppAutoApproved(app.AppId).IsAutoApproved,
                ApprovalReason = policy.IsAppAutoApproved(app.AppId).MatchedBy
            })
            .ToArray();
        // Exactly one status line is always added first; a second line only appears when
        // normalization changed a list, which is what IsAccepted and NormalizationApplied count
        // on.
        var findings = new List<string>();
        if (!source.TrustedAutoApprovalEnabled)
        {
            findings.Add("Trusted-machine auto approval is off by default.");
        }
        else if (!source.TrustedAutoApprovalTrustedMachineAcknowledged)
        {
            findings.Add("Trusted-machine auto approval is requested but inactive until the non-sensitive computer warning is acknowledged.");
        }
        else
        {
            findings.Add(source.TrustedAutoApprovalCompleteControlEnabled
                ? "Trusted-machine auto approval is active for every listed app category with risk warnings visible."
                : "Trusted-machine auto approval is active only for selected apps and categories.");
        }

        // Comparison is by set, so order and exact repeats do not count as changes; for example
        // ["browser","browser"] is accepted, but ["Browser","browser"] normalizes to ["browser"]
        // and adds the finding.
        if (!IdsAccepted(source.TrustedAutoApprovalApprovedCategoryIds, approvedCategoryIds)
            || !IdsAccepted(source.TrustedAutoApprovalApprovedAppIds, approvedAppIds))
        {
            findings.Add("Trusted-machine auto approval lists were normalized to known categories and safe executable app identifiers.");
        }

        // Settings from the earlier policy are carried over unchanged by the with expression.
        return policy with
        {
            IsAccepted = findings.Count == 1,
            CategoryRows = categoryRows,
            AppRows = appRows,
            Findings = findings,
            NormalizationApplied = findings.Count > 1
        };
    }

    /// <summary>
    /// Order of checks: unknown category, then inactive, then complete control, then allowlist; an
    /// unknown id reports "unknown-category" even when the policy is active.
    /// </summary>
    public LocalTrustedAutoApprovalDecision IsCategoryAutoApproved(string? categoryId)
    {
        // Null or blank input normalizes to an empty string, which matches no catalog id and takes
        // the unknown branch.
        var normalizedCategoryId = NormalizeCategoryId(categoryId);
        var category = CategoryCatalog.FirstOrDefault(candidate => string.Equals(candidate.CategoryId, normalizedCategoryId, StringComparison.Ordinal));
        if (category is null)
        {
            return Decision(false, "unknown-category", "Unknown", "No trusted auto-approval category matched the request.");
        }

        if (!IsActive)
        {
            return Decision(false, "inactive", category.RiskLevel, category.RiskWarning);
        }

        if (CompleteControlEnabled)
        {
            return Decision(true, "complete-control", category.RiskLevel, category.RiskWarning);
        }

        // Settings lists are already normalized by Create, so comparing the normalized id
        // ordinally is enough.
        return Settings.TrustedAutoApprovalApprovedCategoryIds.Contains(normalizedCategoryId, StringComparer.Ordinal)
            ? Decision(true, "category-allowlist", category.RiskLevel, category.RiskWarning)
            : Decision(false, "manual-review", category.RiskLevel, category.RiskWarning);
    }

    /// <summary>
    /// Accepts either a bare file name or a full path; for example "C:\Tools\PWSH.EXE" normalizes
    /// to "pwsh.exe" before any lookup.
    /// </summary>
    public LocalTrustedAutoApprovalDecision IsAppAutoApproved(string? appIdOrProcessName)
    {
        var normalizedAppId = NormalizeAppId(appIdOrProcessName);
        // Ids that are not short ASCII .exe names are rejected before any catalog lookup or
        // allowlist check.
        if (!IsSafeAppId(normalizedAppId))
        {
            return Decision(false, "unknown-app", "Unknown", "No trusted auto-approval app matched the request.");
        }

        // Matches on either id or process name, though catalog entries have the same value in
        // both.
        var app = AppCatalog.FirstOrDefault(candidate =>
            string.Equals(candidate.AppId, normalizedAppId, StringComparison.Ordinal)
            || string.Equals(candidate.ProcessName, normalizedAppId, StringComparison.Ordinal));

        if (app is null)
        {
            // Uncataloged executables get a synthetic entry whose risk comes from a category:
            // terminal-shell when the command-host check recognizes the id, otherwise other-apps;
            // keyword inference is not used here.
            var categoryId = DorteRioDesktopActionPolicy.IsKnownCommandHostApplicationId(normalizedAppId)
                ? TerminalShellCategoryId
                : OtherAppsCategoryId;
            var category = CategoryCatalog.First(candidate => string.Equals(candidate.CategoryId, categoryId, StringComparison.Ordinal));
            app = new LocalTrustedAutoApprovalApp
            {
                AppId = normalizedAppId,
                Name = normalizedAppId,
                ProcessName = normalizedAppId,
                CategoryId = category.CategoryId,
                RiskLevel = category.RiskLevel,
                RiskWarning = category.RiskWarning,
                SuggestedForNonSensitiveMachine = category.SuggestedForNonSensitiveMachine
            };
        }

        if (!IsActive)
        {
            return Decision(false, "inactive", app.RiskLevel, app.RiskWarning);
        }

        if (CompleteControlEnabled)
        {
            return Decision(true, "complete-control", app.RiskLevel, app.RiskWarning);
        }

        // The explicit app allowlist is checked before the category, so one app can be approved
        // while the rest of its category stays manual.
        if (Settings.TrustedAutoApprovalApprovedAppIds.Contains(normalizedAppId, StringComparer.Ordinal))
        {
            return Decision(true, "app-allowlist", app.RiskLevel, app.RiskWarning);
        }

        // The nested category call repeats the active and complete-control checks, which already
        // passed here, so only its allowlist result matters. Example: active, categories
        // ["browser"], no apps: "chrome.exe" gives "category-allowlist", while "powershell.exe"
        // gives "manual-review".
        return IsCategoryAutoApproved(app.CategoryId).IsAutoApproved
            ? Decision(true, "category-allowlist", app.RiskLevel, app.RiskWarning)
            : Decision(false, "manual-review", app.RiskLevel, app.RiskWarning);
    }

    /// <summary>
    /// A null sequence yields an empty result instead of throwing.
    /// </summary>
    public IReadOnlyList<LocalTrustedAutoApprovalInstalledAppRow> CreateInstalledAppRows(
        IEnumerable<LocalTrustedAutoApprovalInstalledAppCandidate> candidates)
    {
        // Grouping uses each candidate's AppId as given, compared ordinally; within a group the
        // highest source priority wins and ties fall to the alphabetically first name.
        return (candidates ?? [])
            .Where(candidate => IsSafeAppId(candidate.AppId))
            .GroupBy(candidate => candidate.AppId, StringComparer.Ordinal)
            .Select(group => group
                .OrderByDescending(candidate => CandidateSourcePriority(candidate.Source))
                .ThenBy(candidate => candidate.Name, StringComparer.OrdinalIgnoreCase)
                .First())
            .Select(candidate =>
            {
                // Display data comes from classification with keyword inference, while the
                // decision below comes from IsAppAutoApproved, which classifies uncataloged ids by
                // its own rules.
                var app = ClassifyInstalledApp(candidate);
                // Safe because ClassifyInstalledApp only returns ids from CategoryCatalog.
                var category = CategoryCatalog.First(category => string.Equals(category.CategoryId, app.CategoryId, StringComparison.Ordinal));
                var decision = IsAppAutoApproved(app.AppId);
                return new LocalTrustedAutoApprovalInstalledAppRow
                {
                    AppId = app.AppId,
                    Name = app.Name,
                    ProcessName = app.ProcessName,
                    Source = candidate.Source,
                    CategoryId = app.CategoryId,
                    CategoryName = category.Name,
                    RiskLevel = app.RiskLevel,
                    RiskWarning = app.RiskWarning,
                    IsConfiguredApproved = Settings.TrustedAutoApprovalApprovedAppIds.Contains(app.AppId, StringComparer.Ordinal),
                    IsAutoApproved = decision.IsAutoApproved,
                    ApprovalReason = decision.MatchedBy,
                    SuggestedPosture = category.SuggestedPosture
                };
            })
            .OrderByDescending(row => row.CategoryId is BrowserCategoryId or EmailCategoryId)
            .ThenBy(row => row.CategoryName, StringComparer.Ordinal)
            .ThenBy(row => row.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Catalog entries keep their own ids and risk data, and only the display name comes from the
    /// candidate when it is not blank.
    /// </summary>
    public static LocalTrustedAutoApprovalApp ClassifyInstalledApp(LocalTrustedAutoApprovalInstalledAppCandidate candidate)
    {
        ArgumentNullException.ThrowIfNull(candidate);
        var appId = NormalizeAppId(candidate.AppId);
        var known = AppCatalog.FirstOrDefault(app =>
            string.Equals(app.AppId, appId, StringComparison.Ordinal) || string.Equals(app.ProcessName, appId, StringComparison.Ordinal));
        if (known is not null)
        {
            return known with
            {
                Name = string.IsNullOrWhiteSpace(candidate.Name) ? known.Name : candidate.Name,
                AppId = known.AppId,
                ProcessName = known.ProcessName
            };
        }

        // Unknown executables are classified by keywords in the id and display name, falling back
        // to other-apps if the inferred id were missing from the catalog.
        var categoryId = InferCategoryId(appId, candidate.Name);
        var category = CategoryCatalog.FirstOrDefault(item => string.Equals(item.CategoryId, categoryId, StringComparison.Ordinal))
            ?? CategoryCatalog.First(item => string.Equals(item.CategoryId, OtherAppsCategoryId, StringComparison.Ordinal));
        return new LocalTrustedAutoApprovalApp
        {
            AppId = appId,
            Name = string.IsNullOrWhiteSpace(candidate.Name) ? appId : candidate.Name,
            ProcessName = appId,
            CategoryId = category.CategoryId,
            RiskLevel = category.RiskLevel,
            RiskWarning = category.RiskWarning,
            SuggestedForNonSensitiveMachine = category.SuggestedForNonSensitiveMachine
        };
    }

    /// <summary>
    /// Booleans are written as lowercase "true"/"false"; the id lists are comma-joined and, for a
    /// policy built by Create, already sorted and deduplicated. The four authority flags are fixed
    /// "false" strings independent of settings.
    /// </summary>
    public Dictionary<string, string> CreateAuditDetails()
    {
        return new Dictionary<string, string>
        {
            ["setting"] = "trustedAutoApproval",
            ["enabled"] = IsEnabled.ToString().ToLowerInvariant(),
            ["trustedMachineAcknowledged"] = TrustedMachineAcknowledged.ToString().ToLowerInvariant(),
            ["active"] = IsActive.ToString().ToLowerInvariant(),
            ["completeControlEnabled"] = CompleteControlEnabled.ToString().ToLowerInvariant(),
            ["approvedCategoryIds"] = string.Join(",", Settings.TrustedAutoApprovalApprovedCategoryIds),
            ["approvedAppIds"] = string.Join(",", Settings.TrustedAutoApprovalApprovedAppIds),
            ["publicSiteDispatchAllowed"] = "false",
            ["providerApiAuthorityAllowed"] = "false",
            ["networkDispatchAllowed"] = "false",
            ["solveliaAuthorityGrantsAllowed"] = "false",
            ["requiredFor"] = RequiredFor
        };
    }

    /// <summary>
    /// Small factory that keeps the catalog declaration to one positional call per category.
    /// </summary>
    private static LocalTrustedAutoApprovalCategory Category(
        string categoryId,
        string name,
        string riskLevel,
        string riskWarning,
        string suggestedPosture,
        bool suggestedForNonSensitiveMachine)
    {
        return new LocalTrustedAutoApprovalCategory
        {
            CategoryId = categoryId,
            Name = name,
            RiskLevel = riskLevel,
            RiskWarning = riskWarning,
            SuggestedPosture = suggestedPosture,
            SuggestedForNonSensitiveMachine = suggestedForNonSensitiveMachine
        };
    }

    private static LocalTrustedAutoApprovalApp App(
        string appId,
        string name,
        string processName,
        string categoryId,
        string riskLevel,
        string riskWarning,
        bool suggestedForNonSensitiveMachine)
    {
        return new LocalTrustedAutoApprovalApp
        {
            AppId = appId,
            Name = name,
            ProcessName = processName,
            CategoryId = categoryId,
            RiskLevel = riskLevel,
            RiskWarning = riskWarning,
            SuggestedForNonSensitiveMachine = suggestedForNonSensitiveMachine
        };
    }

    /// <summary>
    /// Single place where decisions are built; MatchedBy carries the reason code shown in rows and
    /// returned to callers.
    /// </summary>
    private static LocalTrustedAutoApprovalDecision Decision(bool isAutoApproved, string matchedBy, string riskLevel, string riskWarning)
    {
        return new LocalTrustedAutoApprovalDecision
        {
            IsAutoApproved = isAutoApproved,
            MatchedBy = matchedBy,
            RiskLevel = riskLevel,
            RiskWarning = riskWarning
        };
    }

    /// <summary>
    /// Values containing a dot are reduced like file names and others are trimmed and lowercased;
    /// only ids present in knownValues survive, then results are deduplicated and sorted ordinally
    /// so stored lists compare stably.
    /// </summary>
    private static IReadOnlyList<string> NormalizeIds(IEnumerable<string> values, IEnumerable<string> knownValues)
    {
        var known = knownValues.ToHashSet(StringComparer.Ordinal);
        return (values ?? [])
            .Select(value => value.Contains('.', StringComparison.Ordinal) ? NormalizeAppId(value) : NormalizeCategoryId(value))
            .Where(known.Contains)
            .Distinct(StringComparer.Ordinal)
            .OrderBy(static value => value, StringComparer.Ordinal)
            .ToArray();
    }

    /// <summary>
    /// Same cleaning shape as NormalizeIds, but the filter is the safe-id rule instead of a known
    /// list. Example: ["C:\App\Foo.EXE", "foo.exe", "bad name.exe"] becomes ["foo.exe"].
    /// </summary>
    private static IReadOnlyList<string> NormalizeApprovedAppIds(IEnumerable<string> values)
    {
        return (values ?? [])
            .Select(static value => NormalizeAppId(value))
            .Where(static value => IsSafeAppId(value))
            .Distinct(StringComparer.Ordinal)
            .OrderBy(static value => value, StringComparer.Ordinal)
            .ToArray();
    }

    /// <summary>
    /// True only when the raw and cleaned lists hold the same distinct strings; a null source
    /// counts as empty.
    /// </summary>
    private static bool IdsAccepted(IEnumerable<string> sourceValues, IEnumerable<string> normalizedValues)
    {
        return (sourceValues ?? []).ToHashSet(StringComparer.Ordinal).SetEquals(normalizedValues);
    }

    /// <summary>
    /// Source labels are trimmed and compared case-insensitively; unrecognized or null sources rank
    /// lowest at 0, so app-path registrations beat running processes, which beat catalog seeds.
    /// </summary>
    private static int CandidateSourcePriority(string source)
    {
        return (source ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "windows app paths" => 3,
            "running process" => 2,
            "trusted auto-approval catalog" => 1,
            _ => 0
        };
    }

    /// <summary>
    /// Id and name are joined and lowercased so that keywords can match either; groups are tested
    /// in a fixed order and the first match wins, so a name containing both "mail" and "code" is
    /// classed as email.
    /// </summary>
    private static string InferCategoryId(string appId, string displayName)
    {
        var value = string.Join(" ", appId, displayName).ToLowerInvariant();
        if (ContainsAny(value, "edge", "chrome", "chromium", "firefox", "brave", BrowserCategoryId, "opera", "vivaldi", "arc", "iexplore"))
        {
            return BrowserCategoryId;
        }

        if (ContainsAny(value, "outlook", "thunderbird", "mail", EmailCategoryId, "mailbird", "mailspring", "emclient", "em client"))
        {
            return EmailCategoryId;
        }

        if (ContainsAny(value, "1password", "bitwarden", "keepass", "lastpass", "dashlane", "credential", "password"))
        {
            return "credential-vault";
        }

        if (ContainsAny(value, "word", "excel", "powerpnt", "powerpoint", "onenote", "acrobat", "notepad", "libreoffice"))
        {
            return "office-documents";
        }

        if (ContainsAny(value, "code", "devenv", "visual studio", "cursor", "rider", "idea", "webstorm", "pycharm", "git"))
        {
            return "developer-tools";
        }

        if (ContainsAny(value, "explorer", "file manager", "totalcmd"))
        {
            return "file-manager";
        }

        if (ContainsAny(value, "powershell", "pwsh", CommandPromptAppId, "terminal", "wt.exe", "bash", "wsl"))
        {
            return TerminalShellCategoryId;
        }

        if (ContainsAny(value, "settings", "systemsettings", "control", "regedit", "taskmgr", "defender", "firewall"))
        {
            return "system-settings";
        }

        return OtherAppsCategoryId;
    }

    /// <summary>
    /// Plain ordinal substring test; callers must lowercase the value, since every needle is
    /// lowercase.
    /// </summary>
    private static bool ContainsAny(string value, params string[] needles)
    {
        return needles.Any(needle => value.Contains(needle, StringComparison.Ordinal));
    }

    [SuppressMessage("Design", "CA1508:Avoid dead conditional code", Justification = "The public normalizer intentionally accepts null-like runtime input from callers.")]
    public static string NormalizeCategoryId(string? categoryId)
    {
        // Null becomes empty, then trimming and invariant lowercasing make " Browser " equal
        // "browser".
        return (categoryId ?? string.Empty).Trim().ToLowerInvariant();
    }

    [SuppressMessage("Design", "CA1508:Avoid dead conditional code", Justification = "The public normalizer intentionally accepts null-like runtime input from callers.")]
    public static string NormalizeAppId(string? appIdOrProcessName)
    {
        var value = (appIdOrProcessName ?? string.Empty).Trim();
        // Blank input returns early so the path call below never receives an empty string.
        if (value.Length == 0)
        {
            return string.Empty;
        }

        // Both slashes are treated as directory separators so that both path styles reduce to the
        // final file name on every platform.
        var fileName = Path.GetFileName(value.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
        // Trimming again removes spaces left around the file name after path separators were
        // stripped.
        return fileName.Trim().ToLowerInvariant();
    }

    public static bool IsSafeAppId(string? appId)
    {
        var normalized = NormalizeAppId(appId);
        // Length bounds include the extension, so the shortest accepted id is one character plus
        // ".exe", as in "a.exe", and ".exe" alone fails.
        if (normalized.Length is < 5 or > 128 || !normalized.EndsWith(".exe", StringComparison.Ordinal))
        {
            return false;
        }

        // Only ASCII letters, digits, hyphen, dot and underscore pass; "opera_gx.exe" is accepted,
        // while a name with a space or non-ASCII letter is rejected.
        return normalized.All(character =>
            char.IsAsciiLetterOrDigit(character)
            || character is '-' or '.' or '_');
    }
}
