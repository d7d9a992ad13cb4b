using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes RequestRoomMessage without granting endpoint, filesystem, network, credential, or runtime access.
/// </summary>
public sealed record RequestRoomMessage
{
    /// <summary>
    /// Gets the MessageId value used by this type.
    /// </summary>
    [Display(Name = "Message")]
    public string MessageId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the RequestId value used by this type.
    /// </summary>
    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the Side value used by this type.
    /// </summary>
    [Display(Name = "Side")]
    public RequestRoomSide Side { get; init; } = RequestRoomSide.System;

    /// <summary>
    /// Gets the ActionKind value used by this type.
    /// </summary>
    [Display(Name = "Action Kind")]
    public RequestRoomActionKind ActionKind { get; init; }

    /// <summary>
    /// Gets the Title value used by this type.
    /// </summary>
    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    /// <summary>
    /// Gets the Body value used by this type.
    /// </summary>
    [Display(Name = "Body")]
    public string Body { get; init; } = string.Empty;

    /// <summary>
    /// Gets the CreatedUtc value used by this type.
    /// </summary>
    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; }

    /// <summary>
    /// Gets the IsLocalOnly value used by this type.
    /// </summary>
    [Display(Name = "Is Local Only")]
    public bool IsLocalOnly { get; init; } = true;

    /// <summary>
    /// Gets the RuntimeEffect value used by this type.
    /// </summary>
    [Display(Name = "Runtime Effect")]
    public string RuntimeEffect { get; init; } = "None. Preview request only.";
}
