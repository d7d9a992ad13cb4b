using System.Text;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Renders the Phase 2.3 acceptance checklist as markdown: the current operational readiness items
/// with their status, then every Windows validation command and script as an open checkbox, since
/// the app records no Windows run of its own.
/// </summary>
public sealed class Phase23AcceptanceReportService : IPhase23AcceptanceReportService
{
    private readonly IWindowsValidationPlanService validationPlanService;
    private readonly IOperationalReadinessService readinessService;
    private readonly IUtcClock clock;

    public Phase23AcceptanceReportService(
        IWindowsValidationPlanService validationPlanService,
        IOperationalReadinessService readinessService,
        IUtcClock clock)
    {
        this.validationPlanService = validationPlanService;
        this.readinessService = readinessService;
        this.clock = clock;
    }

    public async Task<Phase23AcceptanceReport> GenerateMarkdownAsync(CancellationToken cancellationToken = default)
    {
        // Read separately from the readiness snapshot, so this time can differ from the items'
        // observed time.
        var generatedUtc = clock.UtcNow();
        var plan = await validationPlanService.GetPlanAsync(cancellationToken).ConfigureAwait(false);
        var readiness = await readinessService.GetSnapshotAsync(cancellationToken).ConfigureAwait(false);
        var markdown = new StringBuilder()
            .AppendLine("# Phase 2.3 acceptance report")
            .AppendLine()
            .AppendLine($"Generated: {generatedUtc:O}")
            .AppendLine($"Overall readiness: {readiness.OverallStatus}")
            .AppendLine()
            .AppendLine("## Readiness")
            .AppendLine()
            .AppendLine("| Item | Status | Evidence |")
            .AppendLine("|---|---|---|");
        foreach (var item in readiness.Items)
        {
            // Cells are written unescaped; Title, Status and Evidence must hold no '|' or line
            // break to stay one table row.
            markdown.AppendLine($"| {item.Title} | {item.Status} | {item.Evidence} |");
        }

        markdown.AppendLine().AppendLine("## Windows validation").AppendLine();
        foreach (var command in plan.Commands)
        {
            // A required command gets no suffix; an optional one gets "(optional)" right after its
            // name.
            markdown.AppendLine($"- [ ] {command.DisplayName}{(command.IsRequired ? string.Empty : " (optional)")}: `{command.CommandLine}` — expected: {command.ExpectedOutputSummary}");
        }

        foreach (var script in plan.Scripts)
        {
            markdown.AppendLine($"- [ ] `{script.ScriptPath}` — {script.Purpose}");
        }

        // The safety summary and the blocker policy follow as two lines with no blank line between
        // them.
        markdown.AppendLine().AppendLine("## Boundary").AppendLine().AppendLine(plan.SafetyBoundarySummary).AppendLine(plan.ExternalBlockerPolicy);
        return new Phase23AcceptanceReport { GeneratedUtc = generatedUtc, Markdown = markdown.ToString() };
    }
}
