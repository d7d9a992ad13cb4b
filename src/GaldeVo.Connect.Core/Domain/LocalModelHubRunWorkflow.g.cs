using System;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelHubRunWorkflowRequest
{
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Search")]
    public LocalModelHubCatalogSearchRequest Search { get => field; init => field = value; } = new();

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Requested Catalog Entry ID")]
    public string RequestedCatalogEntryId { get => field; init => field = value; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Prompt Text")]
    public string PromptText { get => field; init => field = value; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "User Approved Download")]
    public bool UserApprovedDownload { get => field; init => field = value; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "User Approved Activation")]
    public bool UserApprovedActivation { get => field; init => field = value; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "User Approved Runtime Start")]
    public bool UserApprovedRuntimeStart { get => field; init => field = value; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "User Approved Worker Start")]
    public bool UserApprovedWorkerStart { get => field; init => field = value; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "User Approved Local API")]
    public bool UserApprovedLocalApi { get => field; init => field = value; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Requested Local API Binding")]
    public LocalModelLocalApiBinding RequestedLocalApiBinding { get => field; init => field = value; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Offload Preference")]
    public LocalModelRuntimeOffloadPreference RuntimeOffloadPreference { get => field; init => field = value; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Preferred Backend ID")]
    public string RuntimePreferredBackendId { get => field; init => field = value; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Preferred Device ID")]
    public string RuntimePreferredDeviceId { get => field; init => field = value; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Sampling")]
    public LocalChatSamplingOptions Sampling { get => field; init => field = value; } = new();

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Context Window Tokens")]
    public int ContextWindowTokens { get => field; init => field = value; } = 4096;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Include Loaded SOLVELIA Profile Memory")]
    public bool IncludeLoadedSolveliaProfileMemory { get => field; init => field = value; } = true;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Include Long Term Wiki Memory")]
    public bool IncludeLongTermWikiMemory { get => field; init => field = value; } = true;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Include Registered Local File Context")]
    public bool IncludeRegisteredLocalFileContext { get => field; init => field = value; } = true;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Prompt Assembly Budget Characters")]
    public int PromptAssemblyBudgetCharacters { get => field; init => field = value; } = 32000;
}

public sealed record LocalModelHubRunWorkflowPhaseEvidence
{
    public const string NotStartedState = "NotStarted";

    public const string PassedState = "Passed";

    public const string BlockedState = "Blocked";

    public const string SkippedState = "Skipped";

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Phase Key")]
    public string PhaseKey { get => field; init => field = value; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Phase Label")]
    public string PhaseLabel { get => field; init => field = value; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Phase State")]
    public string PhaseState { get => field; init => field = value; } = NotStartedState;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Started UTC")]
    public global::System.DateTimeOffset StartedUtc { get => field; init => field = value; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Observed UTC")]
    public global::System.DateTimeOffset ObservedUtc { get => field; init => field = value; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Elapsed Milliseconds")]
    public long ElapsedMilliseconds { get => field; init => field = value; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Finding")]
    public string Finding { get => field; init => field = value; } = string.Empty;
}

public sealed record LocalModelHubRunWorkflowPhaseStateDefinition
{
    public static LocalModelHubRunWorkflowPhaseStateDefinition NotStarted { get; } = Create("NotStarted");

    public static LocalModelHubRunWorkflowPhaseStateDefinition Passed { get; } = Create("Passed");

    public static LocalModelHubRunWorkflowPhaseStateDefinition Blocked { get; } = Create("Blocked");

    public static LocalModelHubRunWorkflowPhaseStateDefinition Skipped { get; } = Create("Skipped");

    public static global::System.Collections.Generic.IReadOnlyList<LocalModelHubRunWorkflowPhaseStateDefinition> All { get; } =
    [
        NotStarted,
        Passed,
        Blocked,
        Skipped
    ];

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Phase State")]
    public string Value { get => field; init => field = value; } = string.Empty;

    public static LocalModelHubRunWorkflowPhaseStateDefinition PassedWhen(bool passed)
    {
        return passed ? Passed : Blocked;
    }

    public static LocalModelHubRunWorkflowPhaseStateDefinition FromValue(string value, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("Phase state is required.", parameterName);
        }

        var definition = All.FirstOrDefault(candidate => string.Equals(candidate.Value, value, StringComparison.Ordinal));
        if (definition is null)
        {
            throw new ArgumentException($"Phase state must be one of: {string.Join(", ", All.Select(candidate => candidate.Value))}.", parameterName);
        }

        return definition;
    }

    private static LocalModelHubRunWorkflowPhaseStateDefinition Create(string value)
    {
        return new LocalModelHubRunWorkflowPhaseStateDefinition
        {
            Value = value
        };
    }
}
