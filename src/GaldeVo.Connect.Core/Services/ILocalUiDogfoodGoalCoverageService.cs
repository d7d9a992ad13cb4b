/*
 * Declares a synchronous builder that turns a coverage context into a read-only list of goal
 * coverage items.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ILocalUiDogfoodGoalCoverageService
{
    IReadOnlyList<LocalUiDogfoodGoalCoverageItem> BuildCoverage(LocalUiDogfoodGoalCoverageContext context);
}
