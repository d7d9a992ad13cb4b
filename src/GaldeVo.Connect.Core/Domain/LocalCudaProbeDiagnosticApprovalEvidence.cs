/*
 * Records whether the local owner approved the CUDA Tesla K80 utilization probe, together with
 * findings text that explains the decision. The single factory builds the record from one flag and
 * copies it into both UserApproved and IsAccepted.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalCudaProbeDiagnosticApprovalEvidence
{
    [Display(Name = "User Approved")]
    public bool UserApproved { get; init; }

    [Display(Name = "Operation Name")]
    public string OperationName { get; init; } = string.Empty;

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalCudaProbeDiagnosticApprovalEvidence ForTeslaK80(bool userApproved)
    {
        List<string> findings =
        [
            "CUDA Tesla K80 utilization probe: explicit local owner approval is required before bounded CUDA driver memory operations.",
        ];

        // Two findings result either way: the fixed requirement line first, then either the
        // missing --approve notice or the acceptance note.
        if (!userApproved)
        {
            findings.Add("CUDA Tesla K80 utilization probe: --approve is required because this performs a bounded local CUDA driver memory operation.");
        }
        else
        {
            findings.Add("CUDA Tesla K80 utilization probe: approval accepted for diagnostic driver memory operation only; no GGUF inference claim is allowed.");
        }

        // IsAccepted mirrors userApproved, so a false input yields a record that is not accepted.
        return new LocalCudaProbeDiagnosticApprovalEvidence
        {
            UserApproved = userApproved,
            OperationName = "CUDA Tesla K80 utilization probe",
            IsAccepted = userApproved,
            Findings = findings,
        };
    }
}
