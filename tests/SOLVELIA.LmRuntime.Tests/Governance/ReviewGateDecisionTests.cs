using SOLVELIA.LmRuntime.Governance;

namespace SOLVELIA.LmRuntime.Tests.Governance;

public sealed class ReviewGateDecisionTests
{
    [Theory]
    [InlineData(ReviewGateStatus.NotRequired, true)]
    [InlineData(ReviewGateStatus.Approved, true)]
    [InlineData(ReviewGateStatus.ReviewRequired, true)]
    [InlineData(ReviewGateStatus.Blocked, false)]
    [InlineData(ReviewGateStatus.Unknown, false)]
    public void Allowed_ContinuesDirectlyOrThroughReviewOnly(ReviewGateStatus status, bool allowed)
    {
        // Only Blocked and Unknown refuse. ReviewRequired still counts as allowed because work
        // continues through review.
        Assert.Equal(allowed, new ReviewGateDecision { Status = status }.Allowed);
    }
}
