/*
 * Holds the result of a handoff check as a pass-or-block flag plus the findings list behind it.
 */
namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed record LocalModelCatalogIntakeHandoffValidation(
    bool IsAccepted,
    IReadOnlyList<string> Findings
)
{
    /// <summary>
    /// Findings are stored as given, so an accepted result can still carry them.
    /// </summary>
    public static LocalModelCatalogIntakeHandoffValidation Accepted(IReadOnlyList<string> findings)
        => new(true, findings);

    /// <summary>
    /// Builds the same record as Accepted, but with IsAccepted set to false.
    /// </summary>
    public static LocalModelCatalogIntakeHandoffValidation Blocked(IReadOnlyList<string> findings)
        => new(false, findings);
}
