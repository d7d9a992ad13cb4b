namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Represents the reviewed license sidecar document shape consumed by the managed artifact store.
/// </summary>
public sealed record LocalModelLicenseSidecarDocument
{
   /// <summary>
   /// Gets the exact reviewed license identifier. Wildcards, ranges, SPDX expressions, and prose are rejected.
   /// </summary>
   [Display(Name = "License ID")]
   public string LicenseId { get; init; } = string.Empty;

   /// <summary>
   /// Gets a value indicating whether the sidecar proves local use is allowed.
   /// </summary>
   [Display(Name = "Local Use Allowed")]
   public bool LocalUseAllowed { get; init; }

   /// <summary>
   /// Gets a short sanitized source label.
   /// </summary>
   [Display(Name = "Source")]
   public string Source { get; init; } = "catalog-download";
}
