using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Governance;

/// <summary>
/// Keeps the protected governance anchors (.uai/totem.uai, .uai/taboo.uai, .uai/talisman.uai under
/// any root) read-only. A write attempt on one is refused, queued as a talk-back request for human
/// review and audited; every other path may be written.
/// </summary>
public sealed class GovernanceAnchorGuard : IGovernanceAnchorGuard
{
    private const string Actor = "GaldeVo Connect Governance";

    private readonly ITalkBackQueue talkBackQueue;
    private readonly IAuditLog auditLog;
    private readonly IUtcClock clock;

    public GovernanceAnchorGuard(ITalkBackQueue talkBackQueue, IAuditLog auditLog, IUtcClock clock)
    {
        this.talkBackQueue = talkBackQueue;
        this.auditLog = auditLog;
        this.clock = clock;
    }

    /// <summary>
    /// Anchors are read-only, not hidden, so every path may be read.
    /// </summary>
    public bool CanRead(string path) => true;

    public bool CanWrite(string path) => FindAnchor(path) is null;

    public async Task<GovernanceAnchorWriteValidationResult> ValidateWriteAttemptAsync(
        string path,
        string triggeringContext,
        string blockedOperation,
        CancellationToken cancellationToken = default)
    {
        var anchor = FindAnchor(path);
        if (anchor is null)
        {
            return new GovernanceAnchorWriteValidationResult
            {
                IsAllowed = true,
                Path = path,
                Reason = "The path is not a protected governance anchor."
            };
        }

        var now = clock.UtcNow();
        var talkBack = CreateTalkBackRequest(triggeringContext, blockedOperation, now);
        await talkBackQueue.EnqueueAsync(talkBack, cancellationToken).ConfigureAwait(false);
        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.GovernanceWriteBlocked,
                Actor,
                now,
                talkBack.TalkBackRequestId,
                ApprovalDecision.Blocked,
                $"Blocked write to protected anchor {anchor.RelativePath}.",
                details: new Dictionary<string, string>
                {
                    ["anchor"] = anchor.AnchorKind.ToString(),
                    ["blockedOperation"] = blockedOperation
                }),
            cancellationToken).ConfigureAwait(false);
        return new GovernanceAnchorWriteValidationResult
        {
            IsAllowed = false,
            IsProtectedAnchor = true,
            Path = path,
            Reason = $"{anchor.FileName} is a protected governance anchor and stays read-only.",
            TalkBackRequest = talkBack
        };
    }

    public TalkBackRequest CreateTalkBackRequest(string triggeringContext, string blockedOperation, DateTimeOffset createdUtc) =>
        new()
        {
            TalkBackRequestId = $"talkback-{Guid.NewGuid():N}",
            TriggeringContext = triggeringContext,
            BlockedOperation = blockedOperation,
            NoOpJustification = "Protected governance anchors are read-only; the write was not performed and waits for human review.",
            CreatedUtc = createdUtc
        };

    /// <summary>
    /// Matches the anchor's relative path at the end of the given path, ignoring case and the kind
    /// of slash.
    /// </summary>
    private static ProtectedGovernanceAnchor? FindAnchor(string path)
    {
        var normalized = (path ?? string.Empty).Replace('\\', '/');
        return ProtectedGovernanceAnchor.Definitions().FirstOrDefault(anchor =>
            normalized.Equals(anchor.RelativePath, StringComparison.OrdinalIgnoreCase)
            || normalized.EndsWith("/" + anchor.RelativePath, StringComparison.OrdinalIgnoreCase));
    }
}
