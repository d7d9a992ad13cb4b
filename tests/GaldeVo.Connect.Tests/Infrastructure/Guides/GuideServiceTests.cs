using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.Infrastructure.Guides;

/// <summary>
/// Each guide is asked for as its view model asks (GetGuide/GetWizard with the clock's time) and
/// must carry that time and fill the lists its view model binds.
/// </summary>
public sealed class GuideServiceTests
{
    /// <summary>
    /// A fixed instant rather than the current time, so each GeneratedUtc check shows the guide
    /// carries the time it was given and does not read a clock of its own.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2025, 3, 4, 5, 6, 7, TimeSpan.Zero);

    [Fact]
    public void OnboardingWizardHasUseCasesChecklistRiskLabelsStatesAndAgentPrompt()
    {
        var wizard = new HumanOnboardingWizardService().GetWizard(Now);
        Assert.Equal(Now, wizard.ReleaseSummary.GeneratedUtc);
        // Assert.All over the counts reports the index of the first list that is empty; the order
        // of the counts in this array sets which index names which list.
        Assert.All([wizard.UseCases.Count, wizard.FirstRunChecklist.Count, wizard.UiStates.Count, wizard.NonClaims.Count, wizard.AgentPrompt.RequiredAcknowledgements.Count], count => Assert.NotEqual(0, count));
        Assert.Contains(wizard.RiskLabels, label => label.RequiresApproval);
    }

    [Fact]
    public void FirstLocalSessionKeepsTokensAndApprovalCodesOutOfTheLedger()
    {
        var wizard = new FirstLocalSessionWizardService().GetWizard(Now);
        Assert.Equal(Now, wizard.ReleaseSummary.GeneratedUtc);
        Assert.All([wizard.Prerequisites.Count, wizard.Steps.Count, wizard.RunnerEndpoints.Count, wizard.NonClaims.Count], count => Assert.NotEqual(0, count));
        // Only endpoints that mutate the desktop must require a session token; read-only endpoints
        // are left free of that rule.
        Assert.All(wizard.RunnerEndpoints.Where(endpoint => endpoint.MutatesDesktop), endpoint => Assert.True(endpoint.RequiresSessionToken));
        // Sequence equality is order-sensitive, so exactly these two fields, in this order, must
        // be the ones barred from the ledger; a third barred field fails this check.
        Assert.Equal(["sessionToken", "approvalCode"], wizard.LedgerFields.Where(field => !field.AllowedInLedger).Select(field => field.FieldName));
    }

    [Fact]
    public void ReceiptTimelineHasOrderedEventsAndRemovesSecrets()
    {
        var guide = new ReceiptTimelineReviewService().GetGuide(Now);
        Assert.Equal(Now, guide.ReleaseSummary.GeneratedUtc);
        // Sequences must run 1, 2, 3… in list order with no gap or repeat. An empty timeline also
        // passes, because Range(1, 0) is empty.
        Assert.Equal(Enumerable.Range(1, guide.TimelineEvents.Count), guide.TimelineEvents.Select(item => item.Sequence));
        Assert.Contains(guide.RedactionRules, rule => rule.Field == "sessionToken" && !rule.AllowedInTimeline);
        Assert.NotEmpty(guide.HashChainSteps);
        Assert.DoesNotContain(guide.RunnerEndpoints, endpoint => endpoint.DispatchesDesktopCommand);
    }

    [Fact]
    public void SafeTaskChecklistTasksAreAdvisoryAndUseKnownStatuses()
    {
        var guide = new HumanSafeTaskChecklistService().GetGuide(Now);
        Assert.Equal(Now, guide.ReleaseSummary.GeneratedUtc);
        // Holds for every task present; an empty task list passes too.
        Assert.All(guide.ChecklistTasks, task => Assert.True(task.AdvisoryOnly && !task.DispatchesDesktopCommands));
        // Each task's Status must equal some StatusKey by ordinary, case-sensitive string
        // equality.
        Assert.All(guide.ChecklistTasks, task => Assert.Contains(guide.StatusLabels, label => label.StatusKey == task.Status));
        Assert.NotEmpty(guide.RedactionRules);
        Assert.DoesNotContain(guide.RunnerEndpoints, endpoint => endpoint.DispatchesDesktopCommands);
    }

    [Fact]
    public void MemoryNavigatorSearchesOnlyPackageSafeSources()
    {
        var guide = new HumanMemoryNavigatorService().GetGuide(Now);
        Assert.Equal(Now, guide.ReleaseSummary.GeneratedUtc);
        Assert.All(guide.SourceFamilies, family => Assert.True(family.AppLocalOrPackageSafe));
        Assert.All([guide.WorkflowSteps.Count, guide.RedactionRules.Count, guide.BoundaryItems.Count, guide.NonClaims.Count], count => Assert.NotEqual(0, count));
        Assert.DoesNotContain(guide.RunnerEndpoints, endpoint => endpoint.DispatchesDesktopCommands);
    }

    [Fact]
    public void LearningPathHasGlossaryStepsAndBoundaries()
    {
        var guide = new HumanLearningPathService().GetGuide(Now);
        Assert.Equal(Now, guide.ReleaseSummary.GeneratedUtc);
        Assert.All([guide.SourceFamilies.Count, guide.GlossaryTerms.Count, guide.RedactionRules.Count, guide.BoundaryItems.Count, guide.NonClaims.Count], count => Assert.NotEqual(0, count));
        Assert.All(guide.LearningSteps, step => Assert.NotEmpty(step.ReadNext));
        Assert.DoesNotContain(guide.RunnerEndpoints, endpoint => endpoint.DispatchesDesktopCommands);
    }

    [Fact]
    public void OperatorRunbookSectionsAreAdvisoryAndPrerequisitesBlockReadiness()
    {
        var guide = new HumanOperatorRunbookService().GetGuide(Now);
        Assert.Equal(Now, guide.ReleaseSummary.GeneratedUtc);
        Assert.All(guide.RunbookSections, section => Assert.True(section.AdvisoryOnly));
        Assert.NotEmpty(guide.ManualApprovalBinderItems);
        // Every evidence prerequisite listed must block readiness; none may be optional.
        Assert.All(guide.EvidencePrerequisites, prerequisite => Assert.True(prerequisite.BlocksRunbookReadiness));
        Assert.DoesNotContain(guide.RunnerEndpoints, endpoint => endpoint.DispatchesDesktopCommands);
    }

    [Fact]
    public void PreFlightReviewReturnsToDryRun()
    {
        var guide = new HumanPreFlightReviewService().GetGuide(Now);
        Assert.Equal(Now, guide.ReleaseSummary.GeneratedUtc);
        Assert.All(guide.PreFlightChecks, check => Assert.True(check.RequiredBeforeLocalAction));
        Assert.All([guide.DryRunReturnReasons.Count, guide.RedactionRules.Count, guide.NonClaims.Count], count => Assert.NotEqual(0, count));
        Assert.DoesNotContain(guide.RunnerEndpoints, endpoint => endpoint.DispatchesDesktopCommands);
    }

    [Fact]
    public void DeveloperGatewayAndBrowserValidatorGuidesFillTheirLists()
    {
        var gateway = new DeveloperGatewayGuideService().GetGuide(Now);
        Assert.Equal(Now, gateway.ReleaseSummary.GeneratedUtc);
        Assert.All([gateway.Capabilities.Count, gateway.UsePath.Count, gateway.BoundaryRules.Count], count => Assert.NotEqual(0, count));

        var workbench = new BrowserValidatorWorkbenchGuideService().GetGuide(Now);
        Assert.Equal(Now, workbench.ReleaseSummary.GeneratedUtc);
        Assert.All([workbench.Features.Count, workbench.ExampleGroups.Count, workbench.BoundaryRules.Count], count => Assert.NotEqual(0, count));
    }

    [Fact]
    public void SiteClarityGuideFillsEveryListAndRepairsAreAdvisory()
    {
        var guide = new HumanSiteClarityGuideService().GetGuide(Now);
        Assert.Equal(Now, guide.ReleaseSummary.GeneratedUtc);
        Assert.All([guide.ExplorationSteps.Count, guide.CapabilityBoundaries.Count, guide.RepairedRoutes.Count, guide.GlossaryTerms.Count, guide.BoundaryRules.Count], count => Assert.NotEqual(0, count));
        // Only the repairs must be advisory; the other lists need just to be non-empty.
        Assert.All(guide.ReviewRepairs, repair => Assert.True(repair.AdvisoryOnly));
    }

    [Fact]
    public void ExistingGuidesCarryTheirTimeItemsAndRedactionRules()
    {
        var brief = new HumanAgentBriefService().GetGuide(Now);
        Assert.Equal(Now, brief.ReleaseSummary.GeneratedUtc);
        Assert.All([brief.BriefSections.Count, brief.RedactionRules.Count, brief.BoundaryItems.Count], count => Assert.NotEqual(0, count));

        var inbox = new HumanAgentResponseInboxService().GetGuide(Now);
        Assert.Equal(Now, inbox.ReleaseSummary.GeneratedUtc);
        Assert.NotEmpty(inbox.RedactionRules);

        var journal = new HumanDecisionJournalService().GetGuide(Now);
        Assert.Equal(Now, journal.ReleaseSummary.GeneratedUtc);
        Assert.All([journal.DecisionChoices.Count, journal.MissingEvidenceLabels.Count], count => Assert.NotEqual(0, count));

        var evidence = new HumanEvidenceReviewService().GetGuide(Now);
        Assert.Equal(Now, evidence.ReleaseSummary.GeneratedUtc);
        Assert.All([evidence.EvidenceArtifacts.Count, evidence.RedactionRules.Count], count => Assert.NotEqual(0, count));

        var experience = new HumanExperienceGuideService().GetGuide(Now);
        Assert.Equal(Now, experience.ReleaseSummary.GeneratedUtc);
        Assert.All([experience.HumanJobs.Count, experience.TrustZones.Count], count => Assert.NotEqual(0, count));

        var fixIt = new HumanFixItPlannerService().GetGuide(Now);
        Assert.Equal(Now, fixIt.ReleaseSummary.GeneratedUtc);
        // No evidence input may take raw content, and no step may dispatch desktop commands.
        Assert.All(fixIt.EvidenceInputs, input => Assert.False(input.RawContentAllowed));
        Assert.All(fixIt.FixItSteps, step => Assert.True(step.AdvisoryOnly && !step.DispatchesDesktopCommands));
    }
}
