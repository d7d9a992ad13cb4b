/*
 * Immutable record for where dispatch execution evidence is exported and which requirement,
 * persistence and authority switches apply. The four requirement flags default to true and each of
 * the ten persistence and authority flags defaults to false. Create sets only the three location
 * strings plus those ten false flags, leaving RequiredFor, FilePattern and the requirement flags
 * at their defaults. Display attributes supply a readable label for each property.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalCommandDispatchExecutionExportTarget
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } =
        "Required For Owner-Local Command Dispatch Execution Export";

    [Display(Name = "Search Directory")]
    public string SearchDirectory { get; init; } = string.Empty;

    /// <summary>
    /// The single asterisk marks the varying part of the name between the fixed prefix and .json,
    /// as in local-command-dispatch-execution-abc.json.
    /// </summary>
    [Display(Name = "File Pattern")]
    public string FilePattern { get; init; } =
        "local-command-dispatch-execution-*.json";

    [Display(Name = "Evidence File Name")]
    public string EvidenceFileName { get; init; } = string.Empty;

    [Display(Name = "Evidence Path")]
    public string EvidencePath { get; init; } = string.Empty;

    /// <summary>
    /// Starts as true, like the next three flags, so a target built by Create or a bare initializer
    /// requires this check unless an initializer sets it false.
    /// </summary>
    [Display(Name = "Command Grant Required")]
    public bool CommandGrantRequired { get; init; } = true;

    [Display(Name = "Dispatch Eligibility Required")]
    public bool DispatchEligibilityRequired { get; init; } = true;

    [Display(Name = "Plan SHA 256 Match Required")]
    public bool PlanSha256MatchRequired { get; init; } = true;

    [Display(Name = "List Windows Lane Required")]
    public bool ListWindowsLaneRequired { get; init; } = true;

    /// <summary>
    /// Without an initializer a bool is false, so this and the nine flags after it start disabled.
    /// </summary>
    [Display(Name = "Raw Shell Text Persistence Enabled")]
    public bool RawShellTextPersistenceEnabled { get; init; }

    [Display(Name = "Action Parameter Persistence Enabled")]
    public bool ActionParameterPersistenceEnabled { get; init; }

    [Display(Name = "Prompt Text Persistence Enabled")]
    public bool PromptTextPersistenceEnabled { get; init; }

    [Display(Name = "Generated Text Persistence Enabled")]
    public bool GeneratedTextPersistenceEnabled { get; init; }

    [Display(Name = "Provider API Authority Enabled")]
    public bool ProviderApiAuthorityEnabled { get; init; }

    [Display(Name = "Public Site Command Dispatch Enabled")]
    public bool PublicSiteCommandDispatchEnabled { get; init; }

    [Display(Name = "Wiki Authority Enabled")]
    public bool WikiAuthorityEnabled { get; init; }

    [Display(Name = "SOLVELIA Authority Enabled")]
    public bool SolveliaAuthorityEnabled { get; init; }

    [Display(Name = "Window Title Persistence Enabled")]
    public bool WindowTitlePersistenceEnabled { get; init; }

    [Display(Name = "Process Path Persistence Enabled")]
    public bool ProcessPathPersistenceEnabled { get; init; }

    /// <summary>
    /// Stores the three strings as given, with no null or empty check. Its false assignments repeat
    /// the defaults, so by record value equality the result equals an initializer that sets only
    /// these three strings.
    /// </summary>
    public static LocalCommandDispatchExecutionExportTarget Create(
        string searchDirectory,
        string evidenceFileName,
        string evidencePath)
    {
        return new LocalCommandDispatchExecutionExportTarget
        {
            SearchDirectory = searchDirectory,
            EvidenceFileName = evidenceFileName,
            EvidencePath = evidencePath,
            RawShellTextPersistenceEnabled = false,
            ActionParameterPersistenceEnabled = false,
            PromptTextPersistenceEnabled = false,
            GeneratedTextPersistenceEnabled = false,
            ProviderApiAuthorityEnabled = false,
            PublicSiteCommandDispatchEnabled = false,
            WikiAuthorityEnabled = false,
            SolveliaAuthorityEnabled = false,
            WindowTitlePersistenceEnabled = false,
            ProcessPathPersistenceEnabled = false
        };
    }
}
