using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Provides RequestRoomSnapshot public API members.
/// </summary>
public sealed record RequestRoomSnapshot
{
    /// <summary>
    /// Gets the RoomId value used by this type.
    /// </summary>
    [Display(Name = "Room")]
    public string RoomId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the RequestId value used by this type.
    /// </summary>
    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the ScenarioKey value used by this type.
    /// </summary>
    [Display(Name = "Scenario Key")]
    public string ScenarioKey { get; init; } = string.Empty;

    /// <summary>
    /// Gets the Title value used by this type.
    /// </summary>
    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    /// <summary>
    /// Gets the OwnerPerspective value used by this type.
    /// </summary>
    [Display(Name = "Owner Perspective")]
    public string OwnerPerspective { get; init; } = string.Empty;

    /// <summary>
    /// Gets the RequesterPerspective value used by this type.
    /// </summary>
    [Display(Name = "Requester Perspective")]
    public string RequesterPerspective { get; init; } = string.Empty;

    /// <summary>
    /// Gets the PlainLanguageSummary value used by this type.
    /// </summary>
    [Display(Name = "Plain Language Summary")]
    public string PlainLanguageSummary { get; init; } = string.Empty;

    /// <summary>
    /// Gets the WhatApprovalMeans value used by this type.
    /// </summary>
    [Display(Name = "What Approval Means")]
    public string WhatApprovalMeans { get; init; } = "Approval records a mock grant only.";

    /// <summary>
    /// Gets the WhatStaysDisabled value used by this type.
    /// </summary>
    [Display(Name = "What Stays Disabled")]
    public string WhatStaysDisabled { get; init; } = "Runtime endpoint access remains disabled.";

    /// <summary>
    /// Gets the ComfortPrompt value used by this type.
    /// </summary>
    [Display(Name = "Comfort Prompt")]
    public string ComfortPrompt { get; init; } = string.Empty;

    /// <summary>
    /// Gets the ClarificationPrompt value used by this type.
    /// </summary>
    [Display(Name = "Clarification Prompt")]
    public string ClarificationPrompt { get; init; } = string.Empty;

    /// <summary>
    /// Gets the SuggestedNextStep value used by this type.
    /// </summary>
    [Display(Name = "Suggested Next Step")]
    public string SuggestedNextStep { get; init; } = "Review calmly; approve only if the scope feels clear.";

    /// <summary>
    /// Gets the Status value used by this type.
    /// </summary>
    [Display(Name = "Status")]
    public AgentInboxRequestStatus Status { get; init; }

    /// <summary>
    /// Gets the CreatedUtc value used by this type.
    /// </summary>
    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; }

    /// <summary>
    /// Gets the UpdatedUtc value used by this type.
    /// </summary>
    [Display(Name = "Updated UTC")]
    public DateTimeOffset UpdatedUtc { get; init; }

    /// <summary>
    /// Gets the SnoozedUntilUtc value used by this type.
    /// </summary>
    [Display(Name = "Snoozed Until UTC")]
    public DateTimeOffset? SnoozedUntilUtc { get; init; }

    /// <summary>
    /// Gets the Messages value used by this type.
    /// </summary>
    [Display(Name = "Messages")]
    public IReadOnlyList<RequestRoomMessage> Messages { get; init; } = Array.Empty<RequestRoomMessage>();

    /// <summary>
    /// Gets the Receipts value used by this type.
    /// </summary>
    [Display(Name = "Receipts")]
    public IReadOnlyList<RequestRoomReceipt> Receipts { get; init; } = Array.Empty<RequestRoomReceipt>();

    /// <summary>
    /// Gets the RuntimeEffect value used by this type.
    /// </summary>
    [Display(Name = "Runtime Effect")]
    public string RuntimeEffect { get; init; } = "None. Preview request only.";
}
