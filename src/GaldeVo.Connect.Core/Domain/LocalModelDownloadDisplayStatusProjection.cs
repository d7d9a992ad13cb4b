namespace GaldeVo.Connect.Core.Domain;

using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;

/// <summary>
/// Describes the display-only status projection used by catalog and Hub managed download reports.
/// </summary>
public sealed record LocalModelDownloadDisplayStatusProjection
{
   /// <summary>
   /// Gets the status text used when no catalog download stage manifest has been evaluated.
   /// </summary>
   public const string NoStageManifestStatus = "No catalog download stage manifest has been evaluated.";

   /// <summary>
   /// Gets the status text used when no catalog download hardware fit result has been evaluated.
   /// </summary>
   public const string NoHardwareFitStatus = "No catalog download hardware fit has been evaluated.";
   private const string NoHardwareFitFindingsStatus = "No hardware fit findings were recorded.";
   /// <summary>
   /// Gets the human-readable transfer status.
   /// </summary>
   [Display(Name = "Transfer Status")]
   public string TransferStatus { get; init; } = string.Empty;

   /// <summary>
   /// Gets the human-readable stage manifest status.
   /// </summary>
   [Display(Name = "Stage Manifest Status")]
   public string StageManifestStatus { get; init; } = string.Empty;

   /// <summary>
   /// Gets the human-readable hardware fit status.
   /// </summary>
   [Display(Name = "Hardware Fit Status")]
   public string HardwareFitStatus { get; init; } = string.Empty;

   /// <summary>
   /// Creates a display-only status projection from an existing managed download result.
   /// </summary>
   public static LocalModelDownloadDisplayStatusProjection Create(
      LocalModelDownloadResult result,
      LocalModelDownloadDisplayScope scope)
   {
      // The hardware fit result is checked separately when the hardware status is built, so a
      // result without one fails there rather than here.
      ArgumentNullException.ThrowIfNull(result);

      return new LocalModelDownloadDisplayStatusProjection
      {
         TransferStatus = CreateTransferStatus(result),
         StageManifestStatus = CreateStageManifestStatus(result.StageManifestAccepted, scope),
         HardwareFitStatus = CreateHardwareFitStatus(result.HardwareFitResult)
      };
   }

   private static string CreateTransferStatus(LocalModelDownloadResult result)
   {
      if (result.Outcome == LocalModelDownloadOutcome.Paused)
      {
         // Negative byte counts are clamped to zero, so a count of -1 shows as 0 staged bytes.
         return "Download paused with " +
                Math.Max(0, result.BytesStaged).ToString(CultureInfo.InvariantCulture) +
                " staged byte(s) retained for restart.";
      }

      if (result.Outcome == LocalModelDownloadOutcome.Cancelled)
      {
         return "Download canceled; staged partial data was removed when possible.";
      }

      // Any outcome other than paused or cancelled takes this summary, with counts formatted in
      // invariant culture so the digits carry no locale separators.
      return "Downloaded " +
             Math.Max(0, result.BytesDownloaded).ToString(CultureInfo.InvariantCulture) +
             " byte(s); staged " +
             Math.Max(0, result.BytesStaged).ToString(CultureInfo.InvariantCulture) +
             " byte(s); resumed: " +
             (result.Resumed ? bool.TrueString : bool.FalseString) +
             ".";
   }

   private static string CreateStageManifestStatus(
      bool accepted,
      LocalModelDownloadDisplayScope scope)
   {
      // Unknown scope values throw rather than falling back to generic wording.
      var scopeText = scope switch
      {
         LocalModelDownloadDisplayScope.CatalogRequest => "catalog request",
         LocalModelDownloadDisplayScope.HubRun => "Hub run",
         _ => throw new ArgumentOutOfRangeException(nameof(scope), scope, "Unknown local model download display scope.")
      };
      if (!accepted)
      {
         return "Stage manifest did not pass for this " + scopeText + ".";
      }

      return "Stage manifest accepted for this " + scopeText + ".";
   }

   private static string CreateHardwareFitStatus(
      LocalModelHardwareFitResult hardwareFit)
   {
      ArgumentNullException.ThrowIfNull(hardwareFit);

      // Blank findings are dropped before joining, so the text never has doubled spaces from empty
      // entries; for example, "low memory", "" and "no GPU" become "low memory no GPU".
      var findings = string.Join(
         " ",
         hardwareFit.Findings.Where(static finding => !string.IsNullOrWhiteSpace(finding)));
      // When no usable findings remain, a fixed note is shown instead of an empty tail after the
      // colon.
      if (string.IsNullOrWhiteSpace(findings))
      {
         findings = NoHardwareFitFindingsStatus;
      }

      // A missing or blank status is shown as blocked, so an unevaluated fit never reads as
      // acceptable.
      var status = string.IsNullOrWhiteSpace(hardwareFit.HardwareFitStatus)
         ? "blocked"
         : hardwareFit.HardwareFitStatus.Trim();
      return status + ": " + findings;
   }
}
