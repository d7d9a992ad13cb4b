using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SOLVELIA.LmRuntime.Abstractions;

/// <summary>
/// Provides release version identity for the SOLVELIA LmRuntime SDK.
/// </summary>
public static class RuntimePackageVersion
{
    /// <summary>
    /// Resolved once per type initialization, so later reads never reflect another assembly.
    /// </summary>
    private static readonly string CurrentValue = Resolve(typeof(RuntimePackageVersion).Assembly);

    /// <summary>
    /// Gets the package version derived from the assembly version.
    /// </summary>
    [Display(Name = "Current")]
    public static string Current => CurrentValue;

    /// <summary>
    /// Resolves display package version from an assembly.
    /// </summary>
    /// <param name="assembly">SDK assembly.</param>
    /// <returns>Display package version.</returns>
    public static string Resolve(Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        Version? version = assembly.GetName().Version;
        if (version is null)
        {
            // Returned when the assembly declares no version.
            return "0.0.0";
        }

        // A negative Build means the assembly version has only two parts, so it is shown as 0; for
        // example 1.2 gives "1.2.0". Revision is always dropped.
        int build = Math.Max(0, version.Build);
        return $"{version.Major}.{version.Minor}.{build}";
    }
}
