/*
 * Builds a diagnostic report from readiness, agent, feature-flag, audit and review-queue data,
 * then exports it as JSON or Markdown. GenerateAsync queries each source in turn and groups the
 * values into five titled sections, and each field's name and value are redacted as the field is
 * built. Both exporters call GenerateAsync again, so every export takes a fresh snapshot with a
 * new report id. Each exporter then redacts the whole rendered text once more before returning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class DiagnosticReportService : IDiagnosticReportService
{
    private readonly IOperationalReadinessService readinessService;
    private readonly IGaldeVoControlPlane controlPlane;
    private readonly IHumanReviewQueueService reviewQueueService;
    private readonly IRedactionService redactionService;
    private readonly IUtcClock clock;

    public DiagnosticReportService(
        IOperationalReadinessService readinessService,
        IGaldeVoControlPlane controlPlane,
        IHumanReviewQueueService reviewQueueService,
        IRedactionService redactionService,
        IUtcClock clock)
    {
        this.readinessService = readinessService;
        this.controlPlane = controlPlane;
        this.reviewQueueService = reviewQueueService;
        this.redactionService = redactionService;
        this.clock = clock;
    }

    public async Task<DiagnosticReport> GenerateAsync(CancellationToken cancellationToken = default)
    {
        // The clock is read before any awaited call, so GeneratedUtc marks when collection
        // started, not when it finished. The five queries run one after another, and a failure or
        // cancellation in any of them ends the method without a report.
        var generatedUtc = clock.UtcNow();
        var readiness = await readinessService.GetSnapshotAsync(cancellationToken).ConfigureAwait(false);
        var agent = await controlPlane.GetAgentStatusAsync(cancellationToken).ConfigureAwait(false);
        var flags = await controlPlane.GetFeatureFlagsAsync(cancellationToken).ConfigureAwait(false);
        var auditEvents = await controlPlane.ListAuditEventsAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        var reviewSummary = await reviewQueueService.GetSummaryAsync(cancellationToken).ConfigureAwait(false);

        // The order of this list is the order of sections in both the JSON and the Markdown.
        // SafetyFlags gets one field per flag, so an empty flag list gives a section with no
        // fields. NewestAuditUtc takes the latest timestamp in round-trip "O" format, or "None"
        // when there are no events. Counts use the invariant culture so their digits do not depend
        // on the host locale.
        var sections = new List<DiagnosticReportSection>
        {
            Section(
                "Agent",
                "Display-safe agent state.",
                Field("AgentStatus", agent.Status),
                Field("IpcTransportStatus", agent.IpcTransportStatus),
                Field("RuntimeConnectorStatus", agent.RuntimeConnectorStatus),
                Field("McpRelayStatus", agent.McpRelayStatus),
                Field("CommandExecutionStatus", agent.CommandExecutionStatus)),
            Section(
                "Readiness",
                "Current readiness aggregate.",
                Field("OverallStatus", readiness.OverallStatus.ToString()),
                Field("PassingCount", readiness.PassingCount.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                Field("WarningCount", readiness.WarningCount.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                Field("ManualValidationCount", readiness.ManualValidationCount.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                Field("BlockingCount", readiness.BlockingCount.ToString(System.Globalization.CultureInfo.InvariantCulture))),
            Section(
                "SafetyFlags",
                "Hazardous capabilities remain disabled by default.",
                flags.Select(flag => Field(flag.FeatureKey, flag.StatusLabel)).ToArray()),
            Section(
                "Audit",
                "Append-only UTC audit ledger summary.",
                Field("AuditEventCount", auditEvents.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                Field("NewestAuditUtc", auditEvents.OrderByDescending(auditEvent => auditEvent.UtcTimestamp).FirstOrDefault()?.UtcTimestamp.ToString("O") ?? "None")),
            Section(
                "HumanReview",
                "Safe UAI-1 talk-back review queue summary.",
                Field("ReviewItemCount", reviewSummary.TotalCount.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                Field("Status", reviewSummary.Status))
        };

        // The "N" format writes the Guid as 32 hex digits without hyphens, giving ids such as
        // "diagnostics-" followed by those 32 characters. RedactionStatus is fixed text and is not
        // derived from what the redaction actually did.
        return new DiagnosticReport
        {
            ReportId = $"diagnostics-{Guid.NewGuid():N}",
            GeneratedUtc = generatedUtc,
            RedactionStatus = "Redacted before export; no secrets or protected anchor contents included.",
            Sections = sections
        };
    }

    public async Task<string> ExportJsonAsync(CancellationToken cancellationToken = default)
    {
        var report = await GenerateAsync(cancellationToken).ConfigureAwait(false);
        // The report is serialized through the source-generated metadata for DiagnosticReport. The
        // redaction pass over the finished string also covers the report id, the section titles
        // and the summaries, which Field does not redact.
        var json = JsonSerializer.Serialize(report, GaldeVoJsonContext.Default.DiagnosticReport);
        return redactionService.Redact(json);
    }

    public async Task<string> ExportMarkdownAsync(CancellationToken cancellationToken = default)
    {
        var report = await GenerateAsync(cancellationToken).ConfigureAwait(false);
        var builder = new StringBuilder();
        builder.AppendLine("# GaldeVo Connect Diagnostics");
        builder.AppendLine();
        builder.AppendLine($"Generated UTC: {report.GeneratedUtc:O}");
        builder.AppendLine($"Report: {report.ReportId}");
        builder.AppendLine($"Redaction: {report.RedactionStatus}");

        // Each section is a blank line, a level-two heading, its summary line, and one bullet per
        // field. A section with no fields prints only its heading and summary. Values are written
        // as they are, without Markdown escaping.
        foreach (var section in report.Sections)
        {
            builder.AppendLine();
            builder.AppendLine($"## {section.Title}");
            builder.AppendLine(section.Summary);
            foreach (var field in section.Fields)
            {
                builder.AppendLine($"- {field.Name}: {field.Value}");
            }
        }

        return redactionService.Redact(builder.ToString());
    }

    /// <summary>
    /// The title and summary are not redacted here, and the params array is stored directly as
    /// Fields.
    /// </summary>
    private static DiagnosticReportSection Section(string title, string summary, params DiagnosticReportField[] fields)
    {
        return new DiagnosticReportSection
        {
            Title = title,
            Summary = summary,
            Fields = fields
        };
    }

    /// <summary>
    /// Field is an instance method because it needs redactionService. The name is redacted as well
    /// as the value, because flag names come from the control plane and are not fixed text.
    /// </summary>
    private DiagnosticReportField Field(string name, string value)
    {
        return new DiagnosticReportField
        {
            Name = redactionService.Redact(name),
            Value = redactionService.Redact(value)
        };
    }
}
