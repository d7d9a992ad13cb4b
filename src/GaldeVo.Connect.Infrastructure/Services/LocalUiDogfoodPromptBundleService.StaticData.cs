/*
 * Supplies the fixed tables that the rest of this partial service class reads. They cover shared
 * JSON writer settings, the property names a structured per-prompt response may carry, and word
 * lists for judging whether a lane's issue text is a placeholder or uses jargon. They also hold
 * the catalogue of dogfood prompt templates and the keyword rules that link feedback wording to a
 * route key. Every field is static readonly, so each table is built once when the type initialises
 * and is shared by all instances. The templates' preferred route keys and the route rules' keys
 * use the same ten route names, which ties those two tables together.
 */
using System.Buffers;
using System.ComponentModel;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class LocalUiDogfoodPromptBundleService : ILocalUiDogfoodPromptBundleService
{
    /// <summary>
    /// Only WriteIndented is changed, so every other setting keeps the System.Text.Json default. In
    /// particular, no naming policy is set, so serialized property names come out exactly as
    /// declared in the C# types unless attributes rename them. Because this single instance is
    /// shared, it must not be changed at run time: System.Text.Json locks an options instance once
    /// it has been used and throws on later changes.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    /// <summary>
    /// Lists the seventeen property names a structured per-prompt response can hold. These are a
    /// prompt id, a Pass and an Issues entry for each of five lanes (functionality, clarity,
    /// easyToFind, easyToUnderstand, easyToDo), observed and missing UI signals and evidence
    /// targets, fix recommendations and the next prompt id. Each lane name appears twice, once
    /// ending in Pass and once in Issues. The Ordinal comparer makes membership case-sensitive and
    /// culture-free, so "promptId" is found but "PromptId" or "promptid" is not.
    /// </summary>
    private static readonly HashSet<string> StructuredResponsePropertyNames = new(StringComparer.Ordinal)
    {
        "promptId",
        "functionalityPass",
        "functionalityIssues",
        "clarityPass",
        "clarityIssues",
        "easyToFindPass",
        "easyToFindIssues",
        "easyToUnderstandPass",
        "easyToUnderstandIssues",
        "easyToDoPass",
        "easyToDoIssues",
        "observedUiSignals",
        "missingUiSignals",
        "observedUiEvidenceTargets",
        "missingUiEvidenceTargets",
        "fixRecommendations",
        "nextPromptId"
    };

    /// <summary>
    /// Holds placeholder answers that a lane's Issues text can contain without describing a real
    /// problem. OrdinalIgnoreCase lets "None", "N/A" and "OK" match as well as the lower-case
    /// forms. A HashSet only matches whole strings, though, so "none." with a trailing period or "
    /// none" with a leading space is not found unless the caller trims first. That is also why
    /// singular and plural variants such as "no issue" and "no issues" each need their own entry.
    /// </summary>
    private static readonly HashSet<string> NonActionableLaneIssueValues = new(StringComparer.OrdinalIgnoreCase)
    {
        "none",
        "n/a",
        "na",
        "not applicable",
        "no issue",
        "no issues",
        "no issues found",
        "pass",
        "passed",
        "ok",
        "okay"
    };

    /// <summary>
    /// Lists terms treated as jargon a non-technical owner may trip over. Unlike the two sets
    /// above, this is a plain array with no comparer, so case handling belongs to whichever code
    /// scans it. The entries keep mixed case (lower-case "scaffold", title-case "Phase", upper-case
    /// "JSON", "OAuth2"), and ".uai" keeps its leading dot, so the exact spelling here is what any
    /// comparison starts from.
    /// </summary>
    private static readonly string[] PlainLanguageFrictionTerms =
    [
        "scaffold",
        "Phase",
        "JSON",
        "UTC",
        "DI",
        "MSIX",
        "GGUF",
        "SOLVELIA",
        ".uai",
        "OAuth2",
        "runtime",
        "endpoint",
        "connector",
        "protocol",
        "validation",
        "evidence"
    ];

    /// <summary>
    /// Defines the prompt template catalogue, written with the positional constructor of the record
    /// declared below. Each entry therefore reads: key, persona, experience area, task, expected
    /// action, plain-language flag, and an optional route key. Keys are unique, lower-case and
    /// hyphenated. Four entries (memory-file-handoff-distribution, expert-panel, report-export,
    /// trust-boundary) set RequiresPlainLanguage to false; all others set it true. Entries that
    /// stop after the flag, such as first-glance, get the default empty route key, while
    /// pending-action names "Dashboard". Every route key named here also appears as a RouteKey in
    /// OwnerFeedbackRouteRules, so a new route name belongs in both tables.
    /// </summary>
    private static readonly DogfoodPromptTemplate[] Templates =
    [
        new("first-glance", "New owner", "First impression", "Open this page and decide what it is for in five seconds.", "A clear page purpose and a safe next action are visible.", true),
        new("primary-action", "Busy owner", "Primary task", "Find the main action without reading expert details.", "The app makes the next safe action obvious.", true),
        new("pending-action", "Local action reviewer", "Approvals", "On the dashboard, find whether any local safety request needs approval or denial without opening Advanced.", "Pending Actions Queue, Allow once, and Deny are visible on simple home before Advanced Diagnostics.", true, "Dashboard"),
        new("dashboard-action-map", "Busy owner", "Dashboard chat first", "On the dashboard, type into the chat box, find Enter immediately, and find Settings, Plugins, Requests, and Dogfood Suite without opening Advanced.", "The dashboard shows the chat composer, prompt input, Enter button, readiness summaries, and direct handoffs to centralized Settings, Plugins, Requests, and Dogfood Suite.", true, "Dashboard"),
        new("safety-boundary", "Cautious owner", "Safety", "Confirm what will not run automatically.", "The boundary is understandable without expert vocabulary.", true),
        new("local-only-proof", "Privacy-focused owner", "Privacy", "Confirm whether prompts, files, or telemetry leave the PC.", "Local-only status is understandable.", true),
        new("empty-state", "First-time user", "Empty state", "Understand what to do when there is no data yet.", "The page avoids dead ends.", true),
        new("help-affordance", "Non-technical owner", "Help", "Use a question-mark help affordance instead of exposed blurbs.", "Help is discoverable and the surface stays calm.", true),
        new("navigation-recovery", "Lost owner", "Recovery", "Get back to a sensible next page.", "Route labels make recovery easy.", true),
        new("status-language", "Operator", "Status", "Decide whether the current state is safe, blocked, or ready.", "Status language is plain and actionable.", true),
        new("keyboard-labels", "Keyboard user", "Accessibility", "Reach controls and understand control names without a mouse.", "Automation names and labels are present for critical actions.", true),
        new("mode-toggle", "Non-technical owner", "Mode switch", "Use the title-bar Mode toggle to switch from Simple to Advanced and back on the dashboard, then confirm the Mode applied dashboard state and mode effect summary change both ways.", "The title-bar toggle changes the dashboard between simple home and advanced controls, the Mode applied state and mode effect summary change both ways, and simple mode still shows local model actions.", true, "Dashboard"),
        new("local-model-language", "Non-technical owner", "Model selection", "On the dashboard, confirm the model picker says Choose a local model or full local model and never uses deprecated model shorthand.", "The dashboard describes full local models in plain language and avoids deprecated model-shorthand copy.", true, "Dashboard"),
        new("installed-setup-options", "Recently installed owner", "Installed setup", "Open Installer Readiness and confirm setup choices before action, the recommended open-after-install checkbox, the post-install launch path, the Start fallback, and the scripted/quiet skip rule are easy to find.", "Installer readiness explains setup choices before action and the post-install launch path without leaving the owner stuck at an installed dialog.", true, "InstallerReadiness"),
        new("settings-centralized", "Settings owner", "Settings", "Use Find a setting in Settings to locate this feature's setting in the centralized Settings tabs section instead of hunting around the app.", "The setting lives where an owner expects it, and the Settings finder names the tab and control target.", true, "Settings"),
        new("settings-tabs", "Settings owner", "Settings", "Confirm General, Appearance, Account email, Local control, Runtime, Startup, Command gate, Feature flags, Downloads, and Plugins appear as built-in Settings tabs, with no separate built-in Remote tab.", "Settings are grouped as named tabs instead of scattered controls.", true, "Settings"),
        new("plugin-settings-tab", "Plugin user", "Plugin settings", "Confirm each installed and accepted tab-ready plugin gets its own top-level tab inside the Settings tab section beside General and Appearance, then refresh plugins after adding a local manifest.", "Installed tab-ready plugins have top-level settings tabs after refresh, available or blocked plugins stay in the overview, and accepted relayhub.example or recallvault.example installs create plugin-specific consent boundaries.", true, "Settings"),
        new("plugin-developer-resources", "Plugin developer", "Plugin development", "Open Settings > Plugins. Refresh, search relayhub.example and recallvault.example, open the guide, verify menu buttons, starter kit, templates, schemas, checklist, and submission links; leave logo/site name as-is.", "Plugin development resources are in Settings > Plugins, relayhub.example and recallvault.example are current selectable plugin options, and docsportal.example exposes plugin documentation through a clear top menu plus starter kit, templates, bundled schema copies, copy-paste JSON Schema validation commands, checklist, review packet assembly, and submission process links.", true, "Settings"),
        new("memoryendpoints-settings-connection-test", "Memory operator", "RecallVault plugin settings", "Open Settings > recallvault.example, review shared/public-safe/hosted memory controls, base/workspace/agent fields, the secure workspace-key store, and Test connection; confirm redacted status.", "recallvault.example connection readiness is tested from its own Settings tab with clear next steps, current-user credential storage, no raw workspace key in app settings, and display-safe status.", true, "Settings"),
        new("dark-mode-settings", "Visual comfort user", "Appearance", "Open Settings, choose the Appearance tab, and change Theme to Dark.", "The Appearance tab is easy to find, Dark is plainly labeled, and the app applies dark mode.", true, "Settings"),
        new("trusted-auto-approval-policy", "Cautious owner", "Approval policy", "Open Settings > Local control. Review Trusted-machine auto approval; confirm opt-in, risk warning, Emergency stop, approved categories/apps, and local audit history are easy to find.", "Trusted-machine auto approval is visibly opt-in, warns about risk, keeps Emergency stop visible, shows category/app risk labels and installed-app review, and points to local audit history for setting changes and matched auto-approved decisions.", true, "Settings"),
        new("journey-first-run-local-chat", "First-time owner", "Journey: first local chat", "Open the app to Chat, find the chat box and Enter button first, choose or activate a local model from the Chat path if needed, and confirm a full local model turn can be prepared without a relayhub.example account.", "A first-time owner lands on Chat first, can immediately find the chat box and Enter button, and does not need a website account or remote plugin.", true, "Chat"),
        new("journey-model-runtime-chat", "Model owner", "Journey: model to chat", "Use Models, Runtime, and Chat in order to select a verified full local model, verify runtime readiness, and prepare a local chat turn.", "The model-to-runtime-to-chat path is sequential, clear, locally verified, and easy to recover from if blocked.", true, "Models"),
        new("journey-approval-loop", "Local action reviewer", "Journey: local request review", "Find a waiting local safety request, understand why it is blocked until approved, choose Allow once or Deny, and verify the request outcome is visible.", "A pending local safety request can be found, understood, approved or denied, and checked afterward without searching through unrelated pages.", true, "ApprovalQueue"),
        new("journey-plugin-onboarding", "Plugin user", "Journey: plugin onboarding", "Open Settings, choose Plugins, refresh after adding a manifest, search relayhub.example and recallvault.example, select an installed plugin, open its Settings tab, and verify schema and submission links.", "relayhub.example and recallvault.example are discoverable as current selectable plugins and their settings/resources stay inside Settings.", true, "Settings"),
        new("journey-memoryendpoints-plugin-memory", "Memory operator", "Journey: RecallVault memory", "Refresh the recallvault.example plugin, open its Settings tab, enable shared/public-safe/hosted memory, set workspace/agent fields, review secure key storage, run Test connection, and confirm Codex-safe redacted results.", "The RecallVault plugin journey keeps memory optional, public-safe, centralized in Settings, credential-backed, redacted, and ready for Codex repair intake when any lane fails.", true, "Settings"),
        new("journey-privacy-file-chat", "Privacy-focused owner", "Journey: file-safe chat", "Review Files permissions, approve a local file for chat context, then confirm Chat keeps prompts and file context local.", "File context can be approved locally and the Chat privacy boundary remains obvious.", true, "Files"),
        new("journey-dogfood-repair", "Codex repair operator", "Journey: dogfood repair loop", "Run the full 1000 prompt suite, inspect failed lanes, check installed-app proof, copy Codex repair/intake text, build failed rerun, and rerun failed prompts.", "The dogfood suite must follow the Codex handoff checklist. The dogfood suite closes the loop from installed-app full-model results to Codex repair text, an intake packet, and a failed-prompt rerun bundle.", true, "UxSmokeTest"),
        new("journey-appearance-accessibility", "Low-vision owner", "Journey: readable settings", "Open Settings, switch Appearance to Dark, confirm text stays readable, then return to dashboard without losing the mode state.", "Appearance settings are easy to find, apply visibly, and preserve a readable dashboard.", true, "Settings"),
        new("journey-runtime-recovery", "Recovering owner", "Journey: blocked runtime recovery", "Open Runtime after a blocked local model start, read what stopped the worker, find the next safe fix, and return to Chat.", "Runtime failures explain the blocked worker state and point back to the next safe Chat or Models action.", true, "Runtime"),
        new("model-distillation-readiness-report", "Model distillation lead", "Model distillation report", "Create a detailed distillation readiness report request for the active or selected local model before any student-model work starts.", "A distillation lead can find enough local model identity and readiness evidence to decide whether the active model is suitable as a teacher or baseline.", true, "Models"),
        new("model-distillation-data-boundary-report", "Privacy reviewer", "Model distillation report", "Create a detailed data-boundary report request for model distillation sources, approvals, redaction, consent, and exclusions.", "A privacy reviewer can confirm distillation data sources are local, approved, redacted, and excluded when unsafe or unauthorized.", true, "Files"),
        new("model-distillation-eval-report", "Evaluation engineer", "Model distillation report", "Create a detailed evaluation report request for distillation using teacher, student, regression, scoring, and evidence-link sections.", "An evaluation engineer can reuse the dogfood prompt bundle and local-model result intake as a distillation evaluation harness.", true, "UxSmokeTest"),
        new("model-distillation-runtime-profile-report", "Runtime operator", "Model distillation report", "Create a detailed runtime profile report request for distillation and model use across hardware, token, streaming, and recovery limits.", "A runtime operator can see the constraints and failure states that affect distillation runs and day-to-day local model use.", true, "Models"),
        new("model-use-playbook-report", "Model user", "Model use report", "Create a detailed model-use playbook report request for safe local chat, follow-up state, cancellation, file approval, and privacy proof.", "A model user can understand the practical steps for safe local chat and follow-up use without reading implementation details.", true, "Chat"),
        new("model-distillation-handoff-report", "Release reviewer", "Model distillation report", "Create a detailed distillation handoff report request for Codex with provenance, hashes, failed lanes, rerun links, risks, and next experiments.", "A release reviewer can hand model distillation evidence back to Codex with provenance, hashes, failed-lane fixes, and rerunnable next steps.", true, "UxSmokeTest"),
        new("memory-file-handoff-distribution", "Memory operator", "Memory distribution", "Open Memory and Dogfood Suite, search for file handoff distribution, and verify active Content and Improvement intake counts, ledger dispositions, short-term pointers, long-term links, archives or wiki preservation, exports, manifest, and clear-or-keep-active next action are visible.", "The app makes raw intake, compact memory, long-term links, durable files, archive or wiki preservation, exports, and active-bucket cleanup status visible and rerunnable.", false, "Memory"),
        new("expert-panel", "Power user", "Advanced review", "Find technical details without disturbing the primary path.", "Expert details stay secondary and bounded.", false),
        new("report-export", "Release reviewer", "Evidence export", "Find the local report or receipt for this workflow.", "Export evidence is local and display-safe.", false),
        new("visual-hierarchy", "Designer", "Visual scan", "Check that titles, actions, and status read in the right order.", "The page has a clear scan path.", true),
        new("error-recovery", "Recovering owner", "Error state", "Understand what failed and what to try next.", "Failure text names the next safe repair step.", true),
        new("trust-boundary", "Security reviewer", "Trust boundary", "Confirm approvals, local gates, and disabled authority are visible.", "Authority boundaries are explicit.", false),
        new("copy-density", "Tired owner", "Cognitive load", "Complete the task without reading paragraphs of copy.", "Dense copy is hidden behind help controls.", true),
        new("completion-proof", "QA reviewer", "Task completion", "Tell whether the task finished and where the result is.", "Completion state and evidence location are clear.", true)
    ];

    /// <summary>
    /// Maps feedback wording to a route key, using the same ten route names as the templates'
    /// preferred routes. Every term is lower-case, and several overlap. "setting" sits inside
    /// "settings". "intake" is listed under UxSmokeTest while "intake ledger" is under Memory.
    /// "prompt" is under Chat while "prompt bundle" is under UxSmokeTest. Because this is an array
    /// of tuples rather than a dictionary, the rules keep their written order and a term may recur
    /// across rules. That order decides the outcome for any caller that takes the first matching
    /// rule, so reorder or insert with care.
    /// </summary>
    private static readonly (string RouteKey, string[] Terms)[] OwnerFeedbackRouteRules =
    [
        ("Settings", ["setting", "settings", "dark", "theme", "appearance", "plugin", "plugins", "relayhub.example", "recallvault.example", "docsportal.example", "starter", "template", "submission"]),
        ("Dashboard", ["dashboard", "home", "simple", "advanced", "toggle", "slm", ".slm", "model picker", "choose a local model", "full model", "full local model"]),
        ("InstallerReadiness", ["install", "installed", "installer", "setup", "launch", "start menu", "uninstall", "repair"]),
        ("Memory", ["memory distribution", "file-handoff", "agent-file-handoff", ".uai", "solvelia memory", "intake ledger", "long-term memory", "short-term memory", "manifest"]),
        ("UxSmokeTest", ["dogfood", "prompt bundle", "prompt queue", "intake", "report-", "rerun", "codex"]),
        ("Models", ["models", "download", "import model", "gguf", "onnx"]),
        ("Runtime", ["runtime", "worker", "gpu", "cpu", "blocked model"]),
        ("Chat", ["chat", "prompt", "conversation", "local chat", "enter button", "chat window", "chat box"]),
        ("ApprovalQueue", ["approval", "allow once", "deny", "pending request"]),
        ("Files", ["file", "files", "folder", "local file"])
    ];

    /// <summary>
    /// Represents one prompt template. As a record it gets value equality over all seven members
    /// and a generated ToString. Being private and nested, it is reachable only inside this service
    /// class, and being sealed, it cannot be extended. PreferredRouteKey is the only optional
    /// parameter and defaults to an empty string rather than null, so templates that omit it can be
    /// told apart with an emptiness test and no null check.
    /// </summary>
    private sealed record DogfoodPromptTemplate(
        string Key,
        string Persona,
        string ExperienceArea,
        string Task,
        string ExpectedAction,
        bool RequiresPlainLanguage,
        string PreferredRouteKey = "");
}
