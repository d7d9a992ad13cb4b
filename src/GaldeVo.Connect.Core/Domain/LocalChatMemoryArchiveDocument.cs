/*
 * Same shape as the episodic ledger document and reuses its record type, but carries its own
 * schema tag and a larger default cap of 2000.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalChatMemoryArchiveDocument
{
    [Display(Name = "Schema")]
    public string Schema { get; init; } = "galdevo.local-chat-memory-archive.v1";

    [Display(Name = "Updated UTC")]
    public DateTimeOffset UpdatedUtc { get; init; }

    [Display(Name = "Maximum Record Count")]
    public int MaximumRecordCount { get; init; } = 2000;

    [Display(Name = "Records")]
    public IReadOnlyList<LocalChatEpisodicLedgerRecord> Records { get; init; } = [];
}
