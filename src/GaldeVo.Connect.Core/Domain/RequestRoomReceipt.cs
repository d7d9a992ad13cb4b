using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes RequestRoomReceipt without granting endpoint, filesystem, network, credential, or runtime access.
/// </summary>
public sealed record RequestRoomReceipt
{
    /// <summary>
    /// Gets the ReceiptId value used by this type.
    /// </summary>
    [Display(Name = "Receipt")]
    public string ReceiptId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the RequestId value used by this type.
    /// </summary>
    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the Status value used by this type.
    /// </summary>
    [Display(Name = "Status")]
    public AgentInboxRequestStatus Status { get; init; }

    /// <summary>
    /// Gets the Summary value used by this type.
    /// </summary>
    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;

    /// <summary>
    /// Gets the ShareableText value used by this type.
    /// </summary>
    [Display(Name = "Shareable Text")]
    public string ShareableText { get; init; } = string.Empty;

    /// <summary>
    /// Gets the CreatedUtc value used by this type.
    /// </summary>
    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; }

    /// <summary>
    /// Gets the RuntimeEffect value used by this type.
    /// </summary>
    [Display(Name = "Runtime Effect")]
    public string RuntimeEffect { get; init; } = "None. Preview request only.";
}
