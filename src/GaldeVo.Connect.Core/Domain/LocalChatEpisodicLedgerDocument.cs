/*
 * Plain data for an episodic ledger document: a schema tag, the time it was last updated, a record
 * cap that defaults to 500, and the list of records.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalChatEpisodicLedgerDocument
{
    [Display(Name = "Schema")]
    public string Schema { get; init; } = "galdevo.local-chat-episodic-ledger.v1";

    [Display(Name = "Updated UTC")]
    public DateTimeOffset UpdatedUtc { get; init; }

    /// <summary>
    /// This cap is only a stored number, and nothing in this record trims Records to it.
    /// </summary>
    [Display(Name = "Maximum Record Count")]
    public int MaximumRecordCount { get; init; } = 500;

    [Display(Name = "Records")]
    public IReadOnlyList<LocalChatEpisodicLedgerRecord> Records { get; init; } = [];
}
