namespace GaldeVo.Connect.Core.Domain;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

/// <summary>
/// Describes app-local intake processing evidence recorded with a model download result.
/// </summary>
public sealed record LocalModelDownloadIntakeProcessingEvidence
{
   /// <summary>
   /// Gets a value indicating whether app-local intake processing completed for the download.
   /// </summary>
   [Display(Name = "Intake Processed")]
   public bool IntakeProcessed { get; init; }

   /// <summary>
   /// Gets the intake run identifier including UTC timestamp evidence.
   /// </summary>
   [Display(Name = "Intake Run ID")]
   public string IntakeRunId { get; init; } = string.Empty;

   /// <summary>
   /// Gets the SHA-256 digest recorded for the model registry written by intake processing.
   /// </summary>
   [Display(Name = "Registry SHA 256")]
   public string RegistrySha256 { get; init; } = string.Empty;

   /// <summary>
   /// Gets the SHA-256 digest recorded for the intake run receipt written by intake processing.
   /// </summary>
   [Display(Name = "Run Receipt SHA 256")]
   public string RunReceiptSha256 { get; init; } = string.Empty;

   /// <summary>
   /// Gets a value indicating how many approved staging artifacts were stored.
   /// </summary>
   [Display(Name = "Stored Count")]
   public int StoredCount { get; init; }

   /// <summary>
   /// Gets a value indicating how many duplicate approved artifacts were already current.
   /// </summary>
   [Display(Name = "Already Stored Count")]
   public int AlreadyStoredCount { get; init; }

   /// <summary>
   /// Gets a value indicating how many default user-wide managed intake folders were cleaned.
   /// </summary>
   [Display(Name = "Cleaned Intake Count")]
   public int CleanedIntakeCount { get; init; }

   /// <summary>
   /// Gets a value indicating how many intake files were removed during cleanup.
   /// </summary>
   [Display(Name = "Cleaned Intake File Count")]
   public int CleanedIntakeFileCount { get; init; }

   /// <summary>
   /// Gets a value indicating how many approved artifacts were temporarily blocked by processing validation.
   /// </summary>
   [Display(Name = "Processing Blocked Count")]
   public int ProcessingBlockedCount { get; init; }

   /// <summary>
   /// Gets the number of recorded intake run ledger entries after processing.
   /// </summary>
   [Display(Name = "Intake Ledger Record Count")]
   public int IntakeLedgerRecordCount { get; init; }

   /// <summary>
   /// Gets the number of registry entries written by intake processing.
   /// </summary>
   [Display(Name = "Registry Entry Count")]
   public int RegistryEntryCount { get; init; }

   /// <summary>
   /// Gets a value indicating whether approved runtime execution is allowed by intake processing.
   /// </summary>
   [Display(Name = "Runtime Execution Allowed")]
   public bool RuntimeExecutionAllowed { get; init; }

   /// <summary>
   /// Gets sanitized intake processing evidence findings.
   /// </summary>
   [Display(Name = "Findings")]
   public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

   /// <summary>
   /// Creates evidence from an app-local intake result.
   /// </summary>
   public static LocalModelDownloadIntakeProcessingEvidence Create(
      LocalModelIntakeProcessResult intakeResult,
      LocalModelIntakeRunReceiptEvidence receiptEvidence)
   {
      // Without an intake result the evidence stays at its defaults: not processed, empty
      // identifiers and digests, zero counts and no findings.
      if (intakeResult is null)
      {
         return new LocalModelDownloadIntakeProcessingEvidence();
      }

      // A caller-supplied receipt takes precedence; otherwise the receipt is read from the intake
      // result, so a null intake result must be handled before this line.
      var evidence = receiptEvidence ?? intakeResult.GetCurrentRunReceiptEvidence();
      // The delegation note is always the first finding.
      var findings = new List<string>
      {
         "Catalog download delegated to app-local intake processing."
      };
      // A completed intake run with no ledger record for its timestamp still counts as processed;
      // the gap is surfaced only as a finding.
      if (!evidence.IntakeRunRecorded)
      {
         findings.Add("Catalog download intake processing completed without a matching ledger record for this timestamp.");
      }
      findings.AddRange(evidence.Findings);

      // Runtime execution is always reported as not allowed, whatever the intake result contains.
      return new LocalModelDownloadIntakeProcessingEvidence
      {
         IntakeProcessed = true,
         IntakeRunId = evidence.RunId,
         RegistrySha256 = evidence.RegistrySha256,
         RunReceiptSha256 = evidence.RunReceiptSha256,
         StoredCount = intakeResult.StoredCount,
         AlreadyStoredCount = intakeResult.AlreadyStoredCount,
         CleanedIntakeCount = intakeResult.CleanedIntakeCount,
         CleanedIntakeFileCount = intakeResult.CleanedIntakeFileCount,
         ProcessingBlockedCount = intakeResult.ProcessingBlockedCount,
         IntakeLedgerRecordCount = evidence.IntakeLedgerRecordCount,
         RegistryEntryCount = intakeResult.Registry.Entries.Count,
         RuntimeExecutionAllowed = false,
         Findings = [.. findings.Distinct(StringComparer.Ordinal)]
      };
   }
}
