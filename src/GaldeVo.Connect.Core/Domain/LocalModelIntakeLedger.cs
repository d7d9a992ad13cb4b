/*
 * Defines two immutable records for local model intake: a receipt evidence summary and the ledger
 * document it reads from. FromProcess turns an optional process result into evidence by looking up
 * the current run's ledger record through GetCurrentRunLedgerRecord, then copying its run ID and
 * hashes. The ledger document carries default relative paths, a schema version string and the list
 * of records whose count the evidence reports. In every branch of FromProcess, runtime execution
 * stays disallowed.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelIntakeRunReceiptEvidence
{
    [Display(Name = "Intake Run Recorded")]
    public bool IntakeRunRecorded { get; init; }

    [Display(Name = "Intake Run ID")]
    public string RunId { get; init; } = string.Empty;

    [Display(Name = "Registry SHA 256")]
    public string RegistrySha256 { get; init; } = string.Empty;

    [Display(Name = "Run Receipt SHA 256")]
    public string RunReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Intake Ledger Record Count")]
    public int IntakeLedgerRecordCount { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Returns one of three outcomes, each with a single finding: no process, a process without a
    /// matching ledger record, or a recorded receipt. Only the last sets IntakeRunRecorded true and
    /// fills RunId and both hashes, while the ledger record count is reported whenever a process
    /// exists.
    /// </summary>
    public static LocalModelIntakeRunReceiptEvidence FromProcess(LocalModelIntakeProcessResult? process)
    {
        // A null process yields the remaining defaults: a zero record count, empty strings and
        // IntakeRunRecorded false.
        if (process is null)
        {
            return new LocalModelIntakeRunReceiptEvidence
            {
                RuntimeExecutionAllowed = false,
                Findings = ["Required For Intake Folder Process Evidence: intake processing did not run."]
            };
        }

        LocalModelIntakeLedgerRecord? record = process.GetCurrentRunLedgerRecord();
        if (record is null)
        {
            return new LocalModelIntakeRunReceiptEvidence
            {
                IntakeLedgerRecordCount = process.IntakeLedger.Records.Count,
                RuntimeExecutionAllowed = false,
                Findings = ["Required For Intake Folder Process Evidence: matching intake ledger record was missing."]
            };
        }

        return new LocalModelIntakeRunReceiptEvidence
        {
            IntakeRunRecorded = true,
            RunId = record.RunId,
            RegistrySha256 = record.RegistrySha256,
            RunReceiptSha256 = record.RunReceiptSha256,
            IntakeLedgerRecordCount = process.IntakeLedger.Records.Count,
            RuntimeExecutionAllowed = false,
            Findings = ["Required For Intake Folder Process Evidence: matching intake ledger receipt was recorded."]
        };
    }
}

/// <summary>
/// Display names label each property, the path defaults use backslash separators, and Records
/// defaults to an empty array rather than null.
/// </summary>
public sealed record LocalModelIntakeLedgerDocument
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.local-model-intake-ledger.v1";

    [Display(Name = "Updated UTC")]
    public DateTimeOffset UpdatedUtc { get; init; }

    [Display(Name = "Intake Relative Path")]
    public string IntakeRelativePath { get; init; } = "Models\\Intake";

    [Display(Name = "Content Store Relative Path")]
    public string ContentStoreRelativePath { get; init; } = "Models\\Store\\sha256";

    [Display(Name = "Registry Relative Path")]
    public string RegistryRelativePath { get; init; } = "Models\\Registry\\local-model-registry.json";

    [Display(Name = "Intake Ledger Relative Path")]
    public string IntakeLedgerRelativePath { get; init; } = "Models\\Registry\\local-model-intake-ledger.json";

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Records")]
    public IReadOnlyList<LocalModelIntakeLedgerRecord> Records { get; init; } = Array.Empty<LocalModelIntakeLedgerRecord>();
}
