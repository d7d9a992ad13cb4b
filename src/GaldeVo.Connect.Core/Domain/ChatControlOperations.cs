/*
 * Defines immutable data records for a desktop chat-control feature: a session descriptor with
 * default settings and boundary text, a request to build an action plan from a named macro recipe,
 * the result of that build, and a versioned library of recipes. Each record sets its defaults in a
 * parameterless constructor, and init-only properties let object initializers override those
 * defaults. Display attributes give each property a readable label. The records carry data only
 * and contain no logic.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Desktop-local chat-control session descriptor for Phase 2.24.
/// </summary>
public sealed record ChatControlSessionDescriptor
{
    /// <summary>
    /// Gives every non-bool property a fixed value so a new descriptor has no null members. The two
    /// bool properties stay false, so the descriptor reports no store-approval requirement and no
    /// cloud connection unless an initializer sets them.
    /// </summary>
    public ChatControlSessionDescriptor()
    {
        Version = "0.2.20.0";
        Phase = "Phase 2.24";
        // The value uses a custom scheme rather than an http address, which matches the "Local
        // Session Marker" label on the property.
        LoopbackUrl = "galdevo-connect://chat-control";
        // The environment-variable token is stored literally, and nothing in this record expands
        // it.
        AppLocalStorageDirectory = @"%LOCALAPPDATA%\GaldeVo\Connect\chat-control";
        // An initializer or with-expression replaces this whole list rather than adding to it.
        ApprovedInputModes =
        [
            "paste-agent-plan-json",
            "local-chatbox-json-plan",
            "operator-reviewed-session",
            "local-consent-session",
            "local-action-recipe"
        ];
        ApprovalModes =
        [
            "review-each-action",
            "session-approved",
            "dry-run"
        ];
        // These statements are fixed text carried by the descriptor; nothing in this record
        // enforces them.
        BoundaryStatements =
        [
            "The plan validator runs inside the local C# desktop app.",
            "Command execution is disabled in this release and requires a future owner-approved desktop policy.",
            "The public website does not probe localhost or send desktop commands.",
            "Action plans and action recipes are allowlisted and audited to app-local JSONL files.",
            "The desktop app respects UAC and is not a UAC bypass, Microsoft Store approval, runtime safety certification, credential validation, human approval, model training, AGI, consciousness, sentience, or biological equivalence."
        ];
    }

    [Display(Name = "Version")] public string Version { get; init; }
    [Display(Name = "Phase")] public string Phase { get; init; }
    [Display(Name = "Local Session Marker")] public string LoopbackUrl { get; init; }
    [Display(Name = "App Local Storage Directory")] public string AppLocalStorageDirectory { get; init; }
    [Display(Name = "Approved Input Modes")] public IReadOnlyList<string> ApprovedInputModes { get; init; }
    [Display(Name = "Approval Modes")] public IReadOnlyList<string> ApprovalModes { get; init; }
    [Display(Name = "Microsoft Store Approval Required For Local Use")] public bool MicrosoftStoreApprovalRequiredForLocalUse { get; init; }
    [Display(Name = "Public Cloud Connected")] public bool PublicCloudConnected { get; init; }
    [Display(Name = "Boundary Statements")] public IReadOnlyList<string> BoundaryStatements { get; init; }
}

/// <summary>
/// Request to build a local action plan from a named macro recipe.
/// </summary>
public sealed record ChatControlMacroPlanRequest
{
    public ChatControlMacroPlanRequest()
    {
        // MacroName starts empty, so a request built without an initializer names no recipe.
        // ApprovedByOperator stays false.
        MacroName = string.Empty;
        WorkspaceLabel = "personal-local-workspace";
        // Defaults to the first of the descriptor's ApprovalModes values.
        ApprovalMode = "review-each-action";
        // Starts as an empty dictionary, so a request never carries a null parameter map.
        Parameters = new Dictionary<string, string>();
    }

    [Display(Name = "Macro Name")] public string MacroName { get; init; }
    [Display(Name = "Workspace Label")] public string WorkspaceLabel { get; init; }
    [Display(Name = "Approved By Operator")] public bool ApprovedByOperator { get; init; }
    [Display(Name = "Approval Mode")] public string ApprovalMode { get; init; }
    [Display(Name = "Parameters")] public IReadOnlyDictionary<string, string> Parameters { get; init; }
}

/// <summary>
/// Result of building a local JSON action plan from a named macro recipe.
/// </summary>
public sealed record ChatControlMacroPlanBuildResult
{
    public ChatControlMacroPlanBuildResult()
    {
        // Valid stays false, so a default result reads as a failed build. Strings start empty and
        // lists start as empty arrays, which keeps every member non-null.
        Errors = Array.Empty<string>();
        Warnings = Array.Empty<string>();
        MacroName = string.Empty;
        PlanJson = string.Empty;
        PlanSha256 = string.Empty;
    }

    [Display(Name = "Valid")] public bool Valid { get; init; }
    [Display(Name = "Errors")] public IReadOnlyList<string> Errors { get; init; }
    [Display(Name = "Warnings")] public IReadOnlyList<string> Warnings { get; init; }
    [Display(Name = "Macro Name")] public string MacroName { get; init; }
    [Display(Name = "Plan JSON")] public string PlanJson { get; init; }
    /// <summary>
    /// Not set in the constructor, so it holds default(DateTimeOffset) until an initializer
    /// supplies a time.
    /// </summary>
    [Display(Name = "Generated UTC")] public DateTimeOffset GeneratedUtc { get; init; }
    /// <summary>
    /// Starts empty, and this record does not compute it from PlanJson.
    /// </summary>
    [Display(Name = "Plan SHA 256")] public string PlanSha256 { get; init; }
}

/// <summary>
/// Versioned macro recipe library.
/// </summary>
public sealed record ChatControlMacroLibrary
{
    public ChatControlMacroLibrary()
    {
        LibraryVersion = "1.0";
        DesktopVersion = "0.2.19.0";
        Phase = "Phase 2.23";
        // Recipes and NonClaims start as empty arrays, so enumerating a default library yields
        // nothing rather than failing on null.
        Recipes = Array.Empty<ChatControlMacroRecipe>();
        NonClaims = Array.Empty<string>();
    }

    [Display(Name = "Library Version")] public string LibraryVersion { get; init; }
    [Display(Name = "Desktop Version")] public string DesktopVersion { get; init; }
    [Display(Name = "Phase")] public string Phase { get; init; }
    [Display(Name = "Generated UTC")] public DateTimeOffset GeneratedUtc { get; init; }
    [Display(Name = "Recipes")] public IReadOnlyList<ChatControlMacroRecipe> Recipes { get; init; }
    [Display(Name = "Non Claims")] public IReadOnlyList<string> NonClaims { get; init; }
}
