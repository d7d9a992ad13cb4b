using GaldeVo.Connect.Infrastructure.Security;
using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.Infrastructure.LocalActions;

public sealed class LocalActionRehearsalTests
{
    [Fact]
    public void RehearsalShowsAllowedSamplePlansAndTheQueuesOwnRefusals()
    {
        var queue = new LocalActionQueueService(new CommandExecutionGrantConsumptionService());

        var guide = new LocalActionRehearsalService(queue).GetGuide(DateTimeOffset.UtcNow);

        Assert.All(guide.SamplePlans, plan => Assert.NotEmpty(plan.Actions));
        // Every sample action must be one the queue allows, so taking an action off the allowlist
        // fails this test.
        Assert.All(guide.SamplePlans.SelectMany(plan => plan.Actions), action => Assert.Contains(action, queue.GetAllowedActions()));
        // Exactly five refusals. The reasons are the queue's own validation messages, so rewording
        // one there means changing the expected text here.
        Assert.Equal(5, guide.RedLabelRefusals.Count);
        Assert.Contains(guide.RedLabelRefusals, refusal => refusal.RefusalReason == "Action 1: action type 'run_shell' is not in the local action allowlist.");
        Assert.Contains(guide.RedLabelRefusals, refusal => refusal.RefusalReason == "Plan contains secret-like text; remove it before the plan can be queued.");
        Assert.All(guide.RedLabelRefusals, refusal => Assert.NotEmpty(refusal.RefusalReason));
    }
}
