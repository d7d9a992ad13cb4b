/*
 * Builds a display projection of a provider turn that has already been started. Create copies the
 * turn's outcome, chat turn, worker session, streaming flag and findings unchanged, and derives
 * two values: a local API status projection from the same turn, and a status message chosen from
 * the turn outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalChatProviderStreamRouteProjection(
    LocalModelProviderTurnOutcome Outcome,
    LocalChatTurnResult ChatTurn,
    LocalModelWorkerSessionStartResult WorkerSession,
    LocalChatLocalApiStatusProjection LocalApiStatus,
    bool StreamingReady,
    string StatusMessage,
    IReadOnlyList<string> Findings)
{
    /// <summary>
    /// Fixed label attached to every projection; callers can replace it with an init assignment.
    /// </summary>
    public string RequiredFor { get; init; } = "Required For Chat Provider Stream Route Consolidation Evidence";

    public static LocalChatProviderStreamRouteProjection Create(LocalModelProviderTurnStartResult startedTurn)
    {
        ArgumentNullException.ThrowIfNull(startedTurn);

        // Computed before the constructor call so that the status projection and the message both
        // come from the same started turn.
        var localApiStatus = LocalChatLocalApiStatusProjection.Create(startedTurn);
        return new LocalChatProviderStreamRouteProjection(
            startedTurn.Outcome,
            startedTurn.ChatTurn,
            startedTurn.WorkerSession,
            localApiStatus,
            startedTurn.StreamingReady,
            BuildStatusMessage(startedTurn),
            startedTurn.Findings);
    }

    private static string BuildStatusMessage(LocalModelProviderTurnStartResult startedTurn)
    {
        // Four named outcomes map to fixed messages. Any other outcome falls to the last arm,
        // which checks the chat turn's own outcome: Cancelled gives the cancellation text, and
        // anything else reads as blocked before streaming.
        return startedTurn.Outcome switch
        {
            LocalModelProviderTurnOutcome.StreamingReady => "Provider SDK started a desktop-local worker stream route.",
            LocalModelProviderTurnOutcome.WorkerApprovalRequired => "Turn reached a legacy worker gate state; local chat now starts from verified readiness.",
            LocalModelProviderTurnOutcome.RuntimeApprovalRequired => "Turn reached a legacy runtime gate state; local chat now starts from verified readiness.",
            LocalModelProviderTurnOutcome.WorkerStartBlocked => "Provider SDK worker start was blocked by local worker evidence.",
            _ => startedTurn.ChatTurn.Outcome == LocalChatTurnOutcome.Cancelled
                ? "Turn was cancelled before worker handoff."
                : "Turn is blocked before provider streaming."
        };
    }
}
