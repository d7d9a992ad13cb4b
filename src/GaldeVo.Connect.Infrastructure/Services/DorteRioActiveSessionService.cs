/*
 * Keeps live remote sessions in memory, one per local request, and moves remote work items into
 * the local request room, the audit log and back to the remote side. StartSessionAsync claims a
 * remote session and stores its state. RefreshSessionAsync pulls instructions and legacy review
 * items, runs each queued instruction through the execution service at most once per terminal
 * outcome, records it and acknowledges it. CheckInAsync reports the local receiving flag and
 * stores the remote reply. Every read or change of the session map after a claim happens under one
 * semaphore, so refreshes, check-ins and listings run one at a time.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Holds no persisted state: all sessions, counters and stored results live only in this instance
/// and are gone when the process ends.
/// </summary>
public sealed class DorteRioActiveSessionService : IDorteRioActiveSessionService
{
    /// <summary>
    /// Appended to nearly every room message, remote event, activity detail and snapshot, so each
    /// of those carries the same boundary text.
    /// </summary>
    private const string RuntimeBoundary = "DorteRio.com plugin install, account authentication, and the local Remote Enabled setting gate remote access. Every exact instruction also requires a current local manual or auto-approval decision and is rechecked against the actual target app before execution. Pending actions wait in the local queue. No public page can approve itself; no direct shell API, arbitrary file access, localhost fetch, private-network scan, prompt upload, credential upload, or telemetry is enabled by this session.";
    /// <summary>
    /// Actor name used for room messages that come from remote work items, as opposed to the app's
    /// own system messages.
    /// </summary>
    private const string RemoteActor = "DorteRio.com";
    private readonly IDorteRioConnectClient dorteRioClient;
    private readonly IRequestRoomService requestRoomService;
    private readonly IAuditLog auditLog;
    private readonly IRedactionService redactionService;
    private readonly IDorteRioInstructionExecutionService instructionExecutionService;
    private readonly IEndpointPluginCatalogService endpointPluginCatalog;
    private readonly ISettingsStore settingsStore;
    /// <summary>
    /// Keys are local request ids compared case-insensitively, so "Req-1" and "req-1" address the
    /// same session.
    /// </summary>
    private readonly Dictionary<string, ActiveSessionState> sessions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Single-slot lock around the session map and each session's mutable state;
    /// RefreshSessionAsync holds it across all its remote calls, so a slow client call delays every
    /// other method here.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1, 1);

    public DorteRioActiveSessionService(
        IDorteRioConnectClient dorteRioClient,
        IRequestRoomService requestRoomService,
        IAuditLog auditLog,
        IRedactionService redactionService,
        IDorteRioInstructionExecutionService instructionExecutionService,
        IEndpointPluginCatalogService endpointPluginCatalog,
        ISettingsStore settingsStore)
    {
        ArgumentNullException.ThrowIfNull(dorteRioClient);
        ArgumentNullException.ThrowIfNull(requestRoomService);
        ArgumentNullException.ThrowIfNull(auditLog);
        ArgumentNullException.ThrowIfNull(redactionService);
        ArgumentNullException.ThrowIfNull(instructionExecutionService);
        ArgumentNullException.ThrowIfNull(endpointPluginCatalog);
        ArgumentNullException.ThrowIfNull(settingsStore);
        this.dorteRioClient = dorteRioClient;
        this.requestRoomService = requestRoomService;
        this.auditLog = auditLog;
        this.redactionService = redactionService;
        this.instructionExecutionService = instructionExecutionService;
        this.endpointPluginCatalog = endpointPluginCatalog;
        this.settingsStore = settingsStore;
    }

    /// <summary>
    /// Claims the remote session first, then stores it, then announces it to the room, the remote
    /// event stream, the remote activity feed and the audit log, in that order.
    /// </summary>
    public async Task<DorteRioActiveSessionSnapshot> StartSessionAsync(
        DorteRioHandoff handoff,
        AgentInboxRequest localRequest,
        AppSettings settings,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(handoff);
        ArgumentNullException.ThrowIfNull(localRequest);
        ArgumentNullException.ThrowIfNull(settings);
        // Rejects any timestamp whose offset is not zero before any remote call is made.
        ValidateUtc(observedUtc, nameof(observedUtc));
        if (string.IsNullOrWhiteSpace(localRequest.RequestId))
        {
            throw new ArgumentException("Local request identifier is required.", nameof(localRequest));
        }

        // Runs outside the lock, so other sessions can be refreshed while the claim is in flight;
        // if it throws, nothing is stored.
        var connected = await dorteRioClient.ClaimAsync(
            handoff,
            settings.AppVersion,
            "GaldeVo Connect",
            CreateAdvertisedEndpoint(settings),
            cancellationToken).ConfigureAwait(false);
        // Initial receiving state is copied from the supplied settings inside the constructor;
        // later check-ins overwrite it with the remote reply.
        var session = new ActiveSessionState(
            localRequest.RequestId,
            localRequest.ScenarioKey,
            handoff,
            connected,
            settings,
            observedUtc);

        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The indexer replaces any earlier state for the same id, which resets its counters,
            // stored results and seen ids.
            sessions[localRequest.RequestId] = session;
        }
        finally
        {
            gate.Release();
        }

        // The session is already stored at this point, so if this or a later announcement throws,
        // the session stays registered without the remaining announcements.
        await requestRoomService.AddSystemMessageAsync(
            localRequest.RequestId,
            "DorteRio session connected",
            "DorteRio.com is connected through the accepted separate plugin install. The app bearer token stays in this running desktop process only. " + RuntimeBoundary,
            "GaldeVo Connect",
            observedUtc,
            cancellationToken).ConfigureAwait(false);

        await dorteRioClient.AppendEventAsync(
            connected,
            new DorteRioSessionEventCreate
            {
                EventType = "remote_session_connected",
                Message = "GaldeVo Connect connected a plugin-gated DorteRio session.",
                Evidence = new Dictionary<string, string>
                {
                    ["localRequestId"] = localRequest.RequestId,
                    ["scenario"] = localRequest.ScenarioKey,
                    ["runtimeBoundary"] = RuntimeBoundary,
                },
            },
            cancellationToken).ConfigureAwait(false);

        await dorteRioClient.PublishAgentActivityAsync(
            connected,
            new DorteRioAgentActivitySnapshot
            {
                AgentStatus = "running",
                Headline = "DorteRio session connected",
                Detail = "Remote access is enabled by the accepted DorteRio.com plugin install. " + RuntimeBoundary,
                ActiveApp = "GaldeVo Connect",
                ProgressPercent = 10,
                NeedsAttention = false,
                RiskLevel = "low",
                Evidence = new Dictionary<string, string>
                {
                    ["localRequestId"] = localRequest.RequestId,
                    ["scenario"] = localRequest.ScenarioKey,
                },
            },
            cancellationToken).ConfigureAwait(false);

        // The audit entry holds the remote session id and scenario but not the handoff or claim
        // response objects themselves.
        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.DorteRioSessionClaimed,
                "GaldeVo Connect DorteRio Coordinator",
                observedUtc,
                localRequest.RequestId,
                ApprovalDecision.NotRequired,
                "Plugin-gated DorteRio.com remote session claimed.",
                "Bearer token and nonce were not persisted to the audit log.",
                new Dictionary<string, string>
                {
                    ["remoteSessionId"] = connected.SessionId,
                    ["scenarioKey"] = localRequest.ScenarioKey,
                    ["runtimeBoundary"] = RuntimeBoundary,
                }),
            cancellationToken).ConfigureAwait(false);

        return ToSnapshot(session);
    }

    /// <summary>
    /// Throws, with the lock released by finally, when the session is unknown, the plugin is no
    /// longer installed, or remote receiving is off; otherwise processes every instruction and
    /// legacy review item from one fetch and returns per-call counts alongside the updated session
    /// snapshot.
    /// </summary>
    public async Task<DorteRioActiveSessionRefreshResult> RefreshSessionAsync(
        string localRequestId,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(localRequestId))
        {
            throw new ArgumentException("Local request identifier is required.", nameof(localRequestId));
        }

        ValidateUtc(observedUtc, nameof(observedUtc));
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The lookup key is trimmed, so surrounding spaces in the caller's id do not prevent a
            // match.
            if (!sessions.TryGetValue(localRequestId.Trim(), out var session))
            {
                throw new InvalidOperationException("DorteRio session was not found in the running desktop process.");
            }

            // Plugin state and settings are re-read on every refresh rather than trusted from the
            // claim, so turning either off stops later refreshes.
            var pluginStatus = await endpointPluginCatalog
                .GetDorteRioPluginAsync(cancellationToken)
                .ConfigureAwait(false);
            if (!pluginStatus.IsInstalled)
            {
                throw new InvalidOperationException("DorteRio refresh is disabled because the separate plugin install is no longer accepted.");
            }
            var currentSettings = await settingsStore.LoadAsync(cancellationToken).ConfigureAwait(false);
            // Stored before the receiving check, so the newly loaded settings replace the old ones
            // even when this refresh then throws.
            session.Settings = currentSettings;
            if (!currentSettings.DorteRioReceivingEnabled)
            {
                throw new InvalidOperationException("DorteRio refresh is disabled by the current protected remote receiving setting.");
            }

            var workItems = await dorteRioClient
                .GetWorkItemsAsync(session.Session, cancellationToken)
                .ConfigureAwait(false);
            // These counters cover only this call; the matching session properties are running
            // totals across refreshes.
            var newInstructions = 0;
            var acknowledgedInstructions = 0;
            var executedInstructions = 0;
            var rejectedInstructions = 0;
            var observedQueuedInstructionIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var legacyApprovalItemsIgnored = 0;
            var legacyApprovalDecisionsObserved = 0;
            // Each instruction passes three independent steps: execute once if queued, record to
            // the room, and acknowledge once a stored terminal result exists.
            foreach (var instruction in workItems.Instructions)
            {
                var instructionId = NormalizeWorkItemId(instruction.Id);
                // Items with a blank id are skipped entirely and never counted.
                if (instructionId.Length == 0)
                {
                    continue;
                }

                // Only queued (or status-less) ids are kept for the pending prune after the loop.
                if (ShouldAcknowledge(instruction))
                {
                    observedQueuedInstructionIds.Add(instructionId);
                }

                DorteRioInstructionExecutionResult? executionResult = null;
                // The lookup runs only for queued items and leaves executionResult set when an
                // earlier terminal result exists, so such items are neither executed nor counted
                // again.
                if (ShouldAcknowledge(instruction) &&
                    !session.InstructionResults.TryGetValue(instructionId, out executionResult))
                {
                    // When any gate fails, a rejected result carrying the reason is made locally
                    // and the execution service is never called.
                    var executionBlockReason = GetInstructionExecutionBlockReason(session);
                    executionResult = executionBlockReason is null
                        ? await instructionExecutionService.ExecuteAsync(
                            session.Session.SessionId,
                            instruction,
                            session.Settings,
                            session.ReceivingRemoteMessages,
                            observedUtc,
                            cancellationToken).ConfigureAwait(false)
                        : new DorteRioInstructionExecutionResult
                        {
                            AcknowledgementStatus = "rejected",
                            CommandDispatchExecuted = false,
                            DisplayMessage = executionBlockReason,
                        };
                    // A pending result is not stored in InstructionResults, so while the remote
                    // item stays queued it is passed to ExecuteAsync again on each refresh until a
                    // terminal result comes back.
                    if (string.Equals(
                            executionResult.AcknowledgementStatus,
                            "pending",
                            StringComparison.Ordinal))
                    {
                        session.PendingInstructionIds.Add(instructionId);
                    }
                    else
                    {
                        // Storing the terminal result is what stops later executions of this id
                        // and allows the acknowledgement below.
                        session.InstructionResults[instructionId] = executionResult;
                        session.PendingInstructionIds.Remove(instructionId);
                        // Only a dispatched command with status "completed" counts as executed;
                        // every other terminal status, including "completed" without dispatch,
                        // counts as rejected.
                        if (executionResult.CommandDispatchExecuted &&
                            string.Equals(
                                executionResult.AcknowledgementStatus,
                                "completed",
                                StringComparison.Ordinal))
                        {
                            session.InstructionsExecuted++;
                            executedInstructions++;
                        }
                        else
                        {
                            session.InstructionsRejected++;
                            rejectedInstructions++;
                        }
                    }
                }
                else
                {
                    // A non-queued item reuses any earlier local result; with none,
                    // executionResult stays null and the room gets the "no queued action" wording.
                    session.InstructionResults.TryGetValue(instructionId, out executionResult);
                }

                // First sighting of an id always gets one room message. Example: seen pending on
                // refresh 1, it gets a "waiting for approval" message and no audit entry; when it
                // completes on refresh 2, the branch below adds the terminal message and audit
                // entry.
                if (!session.RecordedInstructionIds.Contains(instructionId))
                {
                    await RecordInstructionOutcomeAsync(
                        session,
                        instruction,
                        instructionId,
                        executionResult,
                        observedUtc,
                        cancellationToken).ConfigureAwait(false);
                    // Added only after the recording call returns, so a failed recording is
                    // retried on the next refresh without re-executing the instruction, whose
                    // terminal result is already stored.
                    session.RecordedInstructionIds.Add(instructionId);
                    if (executionResult is not null &&
                        !string.Equals(
                            executionResult.AcknowledgementStatus,
                            "pending",
                            StringComparison.Ordinal))
                    {
                        // A terminal outcome recorded on first sighting is marked here so the
                        // second branch does not record it again.
                        session.TerminalOutcomeRecordedInstructionIds.Add(instructionId);
                    }

                    // A pending instruction counts as recorded on first sighting; its later
                    // terminal message does not add to this count.
                    session.InstructionsRecorded++;
                    newInstructions++;
                }
                else if (
                    executionResult is not null &&
                    !string.Equals(
                        executionResult.AcknowledgementStatus,
                        "pending",
                        StringComparison.Ordinal) &&
                    session.TerminalOutcomeRecordedInstructionIds.Add(instructionId))
                {
                    // HashSet.Add in the condition returns true only the first time, so each id
                    // gets at most one terminal message and audit entry.
                    await RecordInstructionOutcomeAsync(
                        session,
                        instruction,
                        instructionId,
                        executionResult,
                        observedUtc,
                        cancellationToken).ConfigureAwait(false);
                }

                // Needs a stored terminal result, so pending instructions are not acknowledged
                // until they reach one, and each id is acknowledged once.
                if (
                    ShouldAcknowledge(instruction) &&
                    !session.AcknowledgedInstructionIds.Contains(instructionId) &&
                    session.InstructionResults.TryGetValue(instructionId, out var resultToAcknowledge))
                {
                    // The acknowledgement message goes through SafeText, so it is redacted,
                    // trimmed and capped at 600 characters, with a fixed fallback when the display
                    // message is blank.
                    await dorteRioClient.AcknowledgeInstructionAsync(
                        session.Session,
                        instructionId,
                        new DorteRioInstructionAckRequest
                        {
                            Status = resultToAcknowledge.AcknowledgementStatus,
                            Message = SafeText(
                                resultToAcknowledge.DisplayMessage,
                                "GaldeVo Connect rejected this instruction before execution."),
                        },
                        cancellationToken).ConfigureAwait(false);
                    // Marked only after the remote call returns, so an acknowledgement that throws
                    // is attempted again on the next refresh.
                    session.AcknowledgedInstructionIds.Add(instructionId);
                    session.InstructionsAcknowledged++;
                    acknowledgedInstructions++;
                }
            }

            // Queued instructions that disappeared without a local terminal outcome
            // must not stay in the owner-visible pending count.
            session.PendingInstructionIds.IntersectWith(observedQueuedInstructionIds);
            // Counted after the prune, so the reported pending total matches ids still queued
            // remotely.
            var pendingInstructions = session.PendingInstructionIds.Count;

            // Legacy review items are only reported to the room; no remote decision is applied
            // locally.
            foreach (var approval in workItems.ApprovalRequests)
            {
                var approvalId = NormalizeWorkItemId(approval.Id);
                if (approvalId.Length == 0)
                {
                    continue;
                }

                // A blank status becomes "pending", and others are trimmed and lower-cased before
                // comparison and storage.
                var status = NormalizeStatus(approval.Status);
                // A room message is posted only for a new id or a status change; repeated
                // identical statuses are skipped.
                var changed = !session.ApprovalStatuses.TryGetValue(approvalId, out var previousStatus) ||
                    !string.Equals(previousStatus, status, StringComparison.OrdinalIgnoreCase);
                if (!changed)
                {
                    continue;
                }

                await requestRoomService.AddSystemMessageAsync(
                    session.LocalRequestId,
                    "Legacy remote review item ignored",
                    BuildLegacyApprovalMessage(approval, approvalId, status),
                    RemoteActor,
                    observedUtc,
                    cancellationToken).ConfigureAwait(false);
                session.ApprovalStatuses[approvalId] = status;
                legacyApprovalItemsIgnored++;
                // Only "approved" and "denied" count as decisions; any other status is reported as
                // an ignored item only.
                if (IsApprovalDecision(status))
                {
                    legacyApprovalDecisionsObserved++;
                }
            }

            // LegacyReviewItemsIgnored still holds the previous distinct-id count here, so this
            // flags only new ids. Example: ids A and B known (count 2); A moves to "approved", the
            // count stays 2 and this is false, but the decision counter makes the event below fire
            // anyway.
            var legacyReviewItemsChanged = session.ApprovalStatuses.Count != session.LegacyReviewItemsIgnored;
            session.LegacyReviewItemsIgnored = session.ApprovalStatuses.Count;
            // Recomputed over every stored status rather than added to, so an item that moves from
            // "approved" back to "pending" drops out of the total.
            session.ApprovalDecisionsObserved = session.ApprovalStatuses.Values.Count(IsApprovalDecision);
            session.LastRefreshUtc = observedUtc;
            session.LatestHeadline = BuildRefreshHeadline(
                newInstructions,
                executedInstructions,
                rejectedInstructions,
                pendingInstructions,
                legacyApprovalItemsIgnored,
                legacyApprovalDecisionsObserved);

            // Remote event and activity are sent only when something changed; the audit entry
            // below is written on every successful refresh.
            if (newInstructions > 0 || acknowledgedInstructions > 0 || legacyReviewItemsChanged || legacyApprovalDecisionsObserved > 0)
            {
                await dorteRioClient.AppendEventAsync(
                    session.Session,
                    new DorteRioSessionEventCreate
                    {
                        EventType = "work_items_refreshed",
                        Message = "GaldeVo Connect refreshed DorteRio work items and recorded display-safe local updates.",
                        Evidence = new Dictionary<string, string>
                        {
                            ["localRequestId"] = session.LocalRequestId,
                            ["newInstructions"] = newInstructions.ToString(CultureInfo.InvariantCulture),
                            ["acknowledgedInstructions"] = acknowledgedInstructions.ToString(CultureInfo.InvariantCulture),
                            ["executedInstructions"] = executedInstructions.ToString(CultureInfo.InvariantCulture),
                            ["rejectedInstructions"] = rejectedInstructions.ToString(CultureInfo.InvariantCulture),
                            ["pendingApprovalInstructions"] = pendingInstructions.ToString(CultureInfo.InvariantCulture),
                            ["legacyApprovalItemsIgnored"] = legacyApprovalItemsIgnored.ToString(CultureInfo.InvariantCulture),
                            ["legacyReviewItemsChanged"] = legacyReviewItemsChanged.ToString(CultureInfo.InvariantCulture),
                            ["legacyApprovalDecisionsObserved"] = legacyApprovalDecisionsObserved.ToString(CultureInfo.InvariantCulture),
                            ["protectedRemoteInstructionsExecuted"] = executedInstructions.ToString(CultureInfo.InvariantCulture),
                            ["runtimeBoundary"] = RuntimeBoundary,
                        },
                    },
                    cancellationToken).ConfigureAwait(false);

                // Rejected or pending instructions raise NeedsAttention and move the risk level
                // from "low" to "medium".
                await dorteRioClient.PublishAgentActivityAsync(
                    session.Session,
                    new DorteRioAgentActivitySnapshot
                    {
                        AgentStatus = "running",
                        Headline = session.LatestHeadline,
                        Detail = "DorteRio work items were synced through the accepted plugin install. " + RuntimeBoundary,
                        ActiveApp = "GaldeVo Connect",
                        ProgressPercent = 30,
                        NeedsAttention = rejectedInstructions > 0 || pendingInstructions > 0,
                        RiskLevel = rejectedInstructions > 0 || pendingInstructions > 0 ? "medium" : "low",
                        Evidence = new Dictionary<string, string>
                        {
                            ["localRequestId"] = session.LocalRequestId,
                            ["newInstructions"] = newInstructions.ToString(CultureInfo.InvariantCulture),
                            ["executedInstructions"] = executedInstructions.ToString(CultureInfo.InvariantCulture),
                            ["rejectedInstructions"] = rejectedInstructions.ToString(CultureInfo.InvariantCulture),
                            ["pendingApprovalInstructions"] = pendingInstructions.ToString(CultureInfo.InvariantCulture),
                            ["legacyApprovalItemsIgnored"] = legacyApprovalItemsIgnored.ToString(CultureInfo.InvariantCulture),
                        },
                    },
                    cancellationToken).ConfigureAwait(false);
            }

            await auditLog.AppendAsync(
                AuditEvent.Create(
                    AuditEventType.DorteRioSessionRefreshed,
                    "GaldeVo Connect DorteRio Coordinator",
                    observedUtc,
                    session.LocalRequestId,
                    ApprovalDecision.NotRequired,
                    "Plugin-gated DorteRio.com remote session refreshed.",
                    "Bearer token was kept in memory and not persisted.",
                    new Dictionary<string, string>
                    {
                        ["remoteSessionId"] = session.Session.SessionId,
                        ["newInstructions"] = newInstructions.ToString(CultureInfo.InvariantCulture),
                        ["acknowledgedInstructions"] = acknowledgedInstructions.ToString(CultureInfo.InvariantCulture),
                        ["executedInstructions"] = executedInstructions.ToString(CultureInfo.InvariantCulture),
                        ["rejectedInstructions"] = rejectedInstructions.ToString(CultureInfo.InvariantCulture),
                        ["pendingApprovalInstructions"] = pendingInstructions.ToString(CultureInfo.InvariantCulture),
                        ["legacyApprovalItemsIgnored"] = legacyApprovalItemsIgnored.ToString(CultureInfo.InvariantCulture),
                        ["approvalDecisionsObserved"] = session.ApprovalDecisionsObserved.ToString(CultureInfo.InvariantCulture),
                        ["remoteDecisionsAppliedLocally"] = "0",
                    }),
                cancellationToken).ConfigureAwait(false);

            // LegacyReviewItemsIgnored here is this call's count of changed items, while the
            // snapshot's field of the same name is the total of distinct ids.
            return new DorteRioActiveSessionRefreshResult
            {
                LocalRequestId = session.LocalRequestId,
                RemoteSessionId = session.Session.SessionId,
                NewInstructionsRecorded = newInstructions,
                InstructionsAcknowledged = acknowledgedInstructions,
                InstructionsExecuted = executedInstructions,
                InstructionsRejected = rejectedInstructions,
                InstructionsPendingApproval = pendingInstructions,
                LegacyReviewItemsIgnored = legacyApprovalItemsIgnored,
                ApprovalDecisionsObserved = legacyApprovalDecisionsObserved,
                RemoteDecisionsAppliedLocally = 0,
                RefreshedUtc = observedUtc,
                Session = ToSnapshot(session),
            };
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Uses the caller's settings instead of loading them, and stores them on the session, so the
    /// next refresh's execution gates use them until that refresh reloads settings.
    /// </summary>
    public async Task<DorteRioActiveSessionCheckInResult> CheckInAsync(
        string localRequestId,
        AppSettings settings,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(localRequestId))
        {
            throw new ArgumentException("Local request identifier is required.", nameof(localRequestId));
        }

        ArgumentNullException.ThrowIfNull(settings);
        ValidateUtc(observedUtc, nameof(observedUtc));
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (!sessions.TryGetValue(localRequestId.Trim(), out var session))
            {
                throw new InvalidOperationException("DorteRio session was not found in the running desktop process.");
            }

            // The advertised endpoint is null unless every endpoint setting checks out; see
            // CreateAdvertisedEndpoint.
            var request = new DorteRioCheckInRequest
            {
                ReceivingRemoteMessages = settings.DorteRioReceivingEnabled,
                AppVersion = settings.AppVersion,
                AppInstanceLabel = "GaldeVo Connect",
                AdvertisedEndpoint = CreateAdvertisedEndpoint(settings),
            };
            var response = await dorteRioClient.CheckInAsync(session.Session, request, cancellationToken)
                .ConfigureAwait(false);

            session.LastCheckInUtc = observedUtc;
            // The remote reply, not the local setting sent, decides the receiving flag that later
            // instruction execution checks.
            session.ReceivingRemoteMessages = response.ReceivingRemoteMessages;
            session.Settings = settings;
            session.LatestHeadline = response.ReceivingRemoteMessages
                ? "DorteRio protected remote messages enabled"
                : "DorteRio protected remote messages disabled";
            return new DorteRioActiveSessionCheckInResult
            {
                LocalRequestId = session.LocalRequestId,
                RemoteSessionId = session.Session.SessionId,
                ReceivingRemoteMessages = response.ReceivingRemoteMessages,
                CheckedInUtc = observedUtc,
                Session = ToSnapshot(session),
            };
        }
        finally
        {
            gate.Release();
        }
    }

    public async Task<IReadOnlyList<DorteRioActiveSessionSnapshot>> ListSessionsAsync(
        CancellationToken cancellationToken = default)
    {
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Newest activity first: each session sorts by its last refresh, or by its claim time
            // if it was never refreshed.
            return sessions.Values
                .Select(ToSnapshot)
                .OrderByDescending(session => session.LastRefreshUtc ?? session.ClaimedUtc)
                .ToList();
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// Posts one room message per call and, for non-pending outcomes only, one audit entry.
    /// </summary>
    private async Task RecordInstructionOutcomeAsync(
        ActiveSessionState session,
        DorteRioInstruction instruction,
        string instructionId,
        DorteRioInstructionExecutionResult? executionResult,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken)
    {
        // A null result compares as not pending, so an item with no local result goes down the
        // rejected path.
        var pending = string.Equals(
            executionResult?.AcknowledgementStatus,
            "pending",
            StringComparison.Ordinal);
        // Only the redacted display message or the remote status is written, never the instruction
        // body.
        var message = executionResult is null
            ? $"DorteRio instruction {instructionId} was observed with status {SafeText(instruction.Status, "unknown")}; no queued action was available to execute."
            : "DorteRio instruction " + instructionId + ": " +
                SafeText(executionResult.DisplayMessage, "The instruction was rejected before execution.");
        // Completed requires both a dispatched command and the exact status "completed"; anything
        // else non-pending, including a null result, is treated as rejected.
        var completed = executionResult is not null &&
            executionResult.CommandDispatchExecuted &&
            string.Equals(
                executionResult.AcknowledgementStatus,
                "completed",
                StringComparison.Ordinal);
        var headline = pending
            ? "Remote instruction waiting for approval"
            : completed
                ? "Remote instruction completed"
                : "Remote instruction rejected";

        await requestRoomService.AddSystemMessageAsync(
            session.LocalRequestId,
            headline,
            message + " " + RuntimeBoundary,
            RemoteActor,
            observedUtc,
            cancellationToken).ConfigureAwait(false);

        // Pending outcomes get no audit entry; the later terminal outcome writes the audit entry.
        if (pending)
        {
            return;
        }

        // Dispatch flag is written as "true" or "false"; with no result it is "false" and the
        // acknowledgement status is "not-applicable".
        await auditLog.AppendAsync(
            AuditEvent.Create(
                completed
                    ? AuditEventType.DorteRioInstructionCompleted
                    : AuditEventType.DorteRioInstructionRejected,
                "GaldeVo Connect DorteRio Coordinator",
                observedUtc,
                session.LocalRequestId,
                ApprovalDecision.NotRequired,
                completed
                    ? "Protected remote operator instruction completed through an implemented local executor lane."
                    : "Protected remote operator instruction was rejected before local execution.",
                "Raw instruction text and bearer token were not persisted to the room or audit log.",
                new Dictionary<string, string>
                {
                    ["remoteSessionId"] = session.Session.SessionId,
                    ["instructionId"] = instructionId,
                    ["instructionStatus"] = SafeText(instruction.Status, "unknown"),
                    ["acknowledgementStatus"] = executionResult?.AcknowledgementStatus ?? "not-applicable",
                    ["actionType"] = executionResult?.ActionType ?? string.Empty,
                    ["commandDispatchExecuted"] = (executionResult?.CommandDispatchExecuted ?? false)
                        .ToString()
                        .ToLowerInvariant(),
                }),
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the room text for one legacy review item; the remote title, summary, action, risk and
    /// note go through SafeText, each with its own fallback.
    /// </summary>
    private string BuildLegacyApprovalMessage(DorteRioApprovalRequest approval, string approvalId, string status)
    {
        var title = SafeText(approval.Title, "Legacy DorteRio review item");
        var summary = SafeText(approval.Summary, "No legacy review summary was supplied.");
        var requestedAction = SafeText(approval.RequestedAction, "Review the requested action.");
        var risk = SafeText(approval.RiskLevel, "unknown");
        // The note section is dropped entirely when blank, so no empty "Decision note:" label
        // appears.
        var decision = string.IsNullOrWhiteSpace(approval.DecisionNote)
            ? string.Empty
            : " Decision note: " + SafeText(approval.DecisionNote, string.Empty);

        return $"DorteRio legacy review item {approvalId} is {status}. {title}. {summary} Requested action: {requestedAction} Risk: {risk}.{decision} The accepted DorteRio.com plugin install is the remote-access consent boundary. {RuntimeBoundary}";
    }

    /// <summary>
    /// Blank input returns the fallback unchanged; other input is trimmed, passed to the redaction
    /// service, then cut to 600 characters, so a 750-character result keeps its first 600.
    /// </summary>
    private string SafeText(string? value, string fallback)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return fallback;
        }

        var sanitized = redactionService.Redact(value.Trim());
        return sanitized.Length <= 600 ? sanitized : sanitized[..600];
    }

    /// <summary>
    /// Picks one headline by fixed priority: rejected, then completed, then pending, then legacy
    /// items, then recorded instructions. Example: 1 rejected and 2 completed gives "1 remote
    /// instruction(s) rejected".
    /// </summary>
    private static string BuildRefreshHeadline(
        int newInstructions,
        int executedInstructions,
        int rejectedInstructions,
        int pendingInstructions,
        int legacyApprovalItemsIgnored,
        int legacyApprovalDecisionsObserved)
    {
        if (rejectedInstructions > 0)
        {
            return $"{rejectedInstructions} remote instruction(s) rejected";
        }

        if (executedInstructions > 0)
        {
            return $"{executedInstructions} remote instruction(s) completed";
        }

        if (pendingInstructions > 0)
        {
            return $"{pendingInstructions} remote instruction(s) waiting for local approval";
        }

        if (legacyApprovalItemsIgnored > 0)
        {
            return $"{legacyApprovalItemsIgnored} legacy remote review item(s) ignored";
        }

        if (legacyApprovalDecisionsObserved > 0)
        {
            return $"{legacyApprovalDecisionsObserved} legacy remote review decision(s) observed";
        }

        return newInstructions > 0
            ? $"{newInstructions} remote instruction(s) recorded"
            : "DorteRio work items synced";
    }

    /// <summary>
    /// Returns null, so no endpoint is advertised, unless receiving and advertising are both on,
    /// the host is non-blank and the port is 1 to 65535; port 0 or 70000 gives null. The scheme is
    /// passed as is.
    /// </summary>
    private static DorteRioAdvertisedEndpoint? CreateAdvertisedEndpoint(AppSettings settings)
    {
        if (!settings.DorteRioReceivingEnabled ||
            !settings.DorteRioAdvertisedEndpointEnabled ||
            string.IsNullOrWhiteSpace(settings.DorteRioAdvertisedHost) ||
            settings.DorteRioAdvertisedPort is < 1 or > 65535)
        {
            return null;
        }

        return new DorteRioAdvertisedEndpoint
        {
            Host = settings.DorteRioAdvertisedHost,
            Port = settings.DorteRioAdvertisedPort,
            Scheme = settings.DorteRioAdvertisedScheme,
        };
    }

    /// <summary>
    /// Case-insensitive, and null yields false.
    /// </summary>
    private static bool IsApprovalDecision(string? status) =>
        string.Equals(status, "approved", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(status, "denied", StringComparison.OrdinalIgnoreCase);

    private static string NormalizeStatus(string? status) =>
        string.IsNullOrWhiteSpace(status) ? "pending" : status.Trim().ToLowerInvariant();

    /// <summary>
    /// Blank ids become empty, which callers use as the signal to skip the item.
    /// </summary>
    private static string NormalizeWorkItemId(string? value) =>
        string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();

    /// <summary>
    /// A blank status is treated the same as "queued", so such items are executed and acknowledged.
    /// </summary>
    private static bool ShouldAcknowledge(DorteRioInstruction instruction) =>
        string.IsNullOrWhiteSpace(instruction.Status) ||
        string.Equals(instruction.Status.Trim(), "queued", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns the first failing gate's reason, or null when execution may proceed; scope is
    /// checked first, then receiving, then the two owner settings.
    /// </summary>
    private static string? GetInstructionExecutionBlockReason(ActiveSessionState session)
    {
        if (string.Equals(session.Handoff.Scope?.Trim(), "review-only", StringComparison.OrdinalIgnoreCase))
        {
            return "The DorteRio session is review-only; queued instructions cannot execute locally.";
        }

        // A null or unrecognised scope is refused as well; only the two named scopes, trimmed and
        // case-insensitive, get past this check.
        if (!string.Equals(session.Handoff.Scope?.Trim(), "plugin-gated-remote-control", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(session.Handoff.Scope?.Trim(), "remote-control", StringComparison.OrdinalIgnoreCase))
        {
            return "The DorteRio session scope does not grant protected local instruction execution.";
        }

        // Uses the flag from the last check-in reply, or the claim-time setting if no check-in has
        // happened.
        if (!session.ReceivingRemoteMessages)
        {
            return "Protected remote receiving is disabled for the current DorteRio session.";
        }

        if (!session.Settings.CommandExecutionCapabilityEnabled)
        {
            return "Local command execution capability is disabled in the current owner settings.";
        }

        return session.Settings.AiDesktopControlEnabled
            ? null
            : "AI desktop control is disabled in the current owner settings.";
    }

    /// <summary>
    /// Status is always "connected", and the pending count is read live from the pending id set.
    /// </summary>
    private static DorteRioActiveSessionSnapshot ToSnapshot(ActiveSessionState session) =>
        new()
        {
            LocalRequestId = session.LocalRequestId,
            RemoteSessionId = session.Session.SessionId,
            SessionApiUrl = session.Session.SessionApiUrl,
            EventsUrl = session.Session.EventsUrl,
            ScenarioKey = session.ScenarioKey,
            Status = "connected",
            ClaimedUtc = session.ClaimedUtc,
            LastRefreshUtc = session.LastRefreshUtc,
            LastCheckInUtc = session.LastCheckInUtc,
            ReceivingRemoteMessages = session.ReceivingRemoteMessages,
            InstructionsRecorded = session.InstructionsRecorded,
            InstructionsAcknowledged = session.InstructionsAcknowledged,
            InstructionsExecuted = session.InstructionsExecuted,
            InstructionsRejected = session.InstructionsRejected,
            InstructionsPendingApproval = session.PendingInstructionIds.Count,
            LegacyReviewItemsIgnored = session.LegacyReviewItemsIgnored,
            ApprovalDecisionsObserved = session.ApprovalDecisionsObserved,
            RemoteDecisionsAppliedLocally = session.RemoteDecisionsAppliedLocally,
            LatestHeadline = session.LatestHeadline,
            RuntimeBoundary = RuntimeBoundary,
        };

    /// <summary>
    /// Only the offset is checked: DateTimeOffset.UtcNow passes, while the same instant written
    /// with +02:00 throws.
    /// </summary>
    private static void ValidateUtc(DateTimeOffset timestamp, string parameterName)
    {
        if (timestamp.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Timestamp must use a UTC offset.", parameterName);
        }
    }

    /// <summary>
    /// Mutable per-session record; the service changes it inside the lock during refreshes and
    /// check-ins.
    /// </summary>
    private sealed class ActiveSessionState
    {
        /// <summary>
        /// Replaced by each refresh and check-in headline.
        /// </summary>
        public string LatestHeadline { get; set; } = "DorteRio session connected";

        public ActiveSessionState(
            string localRequestId,
            string scenarioKey,
            DorteRioHandoff handoff,
            DorteRioConnectedSession session,
            AppSettings settings,
            DateTimeOffset claimedUtc)
        {
            LocalRequestId = localRequestId;
            ScenarioKey = scenarioKey;
            Handoff = handoff;
            Session = session;
            Settings = settings;
            ClaimedUtc = claimedUtc;
            // Starting value only; CheckInAsync replaces it with the remote reply.
            ReceivingRemoteMessages = settings.DorteRioReceivingEnabled;
        }

        public string LocalRequestId { get; }
        public string ScenarioKey { get; }
        public DorteRioHandoff Handoff { get; }
        public DorteRioConnectedSession Session { get; }
        /// <summary>
        /// Replaced by reloaded settings on refresh and by caller settings on check-in, and read by
        /// the execution gates.
        /// </summary>
        public AppSettings Settings { get; set; }
        public DateTimeOffset ClaimedUtc { get; }
        public DateTimeOffset? LastRefreshUtc { get; set; }
        public DateTimeOffset? LastCheckInUtc { get; set; }
        public bool ReceivingRemoteMessages { get; set; }
        public int InstructionsRecorded { get; set; }
        public int InstructionsAcknowledged { get; set; }
        public int InstructionsExecuted { get; set; }
        public int InstructionsRejected { get; set; }
        /// <summary>
        /// Ids that have had at least one room message; all id sets here ignore case.
        /// </summary>
        public HashSet<string> RecordedInstructionIds { get; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> AcknowledgedInstructionIds { get; } = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Only terminal outcomes are stored here; a stored entry both prevents re-execution and
        /// allows acknowledgement.
        /// </summary>
        public Dictionary<string, DorteRioInstructionExecutionResult> InstructionResults { get; } =
            new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Ids whose last result was pending; pruned each refresh to ids still queued remotely.
        /// </summary>
        public HashSet<string> PendingInstructionIds { get; } = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Ids whose terminal outcome has already been written, so it is not written twice.
        /// </summary>
        public HashSet<string> TerminalOutcomeRecordedInstructionIds { get; } = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Last normalised status per legacy review id, used to detect status changes between
        /// refreshes.
        /// </summary>
        public Dictionary<string, string> ApprovalStatuses { get; } = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Total distinct legacy ids seen, and also the previous count used for change detection on
        /// the next refresh.
        /// </summary>
        public int LegacyReviewItemsIgnored { get; set; }
        public int ApprovalDecisionsObserved { get; set; }
        public int RemoteDecisionsAppliedLocally { get; set; }
    }
}
