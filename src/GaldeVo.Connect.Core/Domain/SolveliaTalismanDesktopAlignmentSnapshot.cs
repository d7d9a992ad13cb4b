/*
 * Holds a fixed record of how one desktop release lines up with a site package, a connector
 * package, its hosts and its MySQL schema, plus the lists and yes/no flags that say what the
 * desktop does and does not do. Every property is init-only, so values are set once by an object
 * initializer or a `with` expression, and any member left unset keeps the default declared here.
 * Each property carries a Display name for presentation. No code here checks that the values agree
 * with each other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text.Json;
using System.Security.Cryptography;

namespace GaldeVo.Connect.Core.Domain
{
    /// <summary>
    /// Record equality compares every property, but the list and dictionary properties compare by
    /// reference, so two snapshots built with equal yet separate collections are not equal.
    /// </summary>
    public sealed record SolveliaTalismanDesktopAlignmentSnapshot
    {
        /// <summary>
        /// The record never generates an id; left unset it stays an empty string, and GeneratedUtc
        /// stays at the default DateTimeOffset value.
        /// </summary>
        [Display(Name = "Snapshot")]
        public string SnapshotId { get; init; } = string.Empty;
        [Display(Name = "Generated UTC")]
        public DateTimeOffset GeneratedUtc { get; init; }
        /// <summary>
        /// The release, package, path and URL defaults are fixed text, so a snapshot built without
        /// setting them reports these values whatever build actually produced it.
        /// </summary>
        [Display(Name = "Desktop Release Version")]
        public string DesktopReleaseVersion { get; init; } = "0.2.12.0";
        [Display(Name = "Desktop Release Phase")]
        public string DesktopReleasePhase { get; init; } = "Phase 2.16";
        [Display(Name = "Desktop Release Name")]
        public string DesktopReleaseName { get; init; } = "Real Desktop Feature Review Screenshots Boundary and Evidence Collector";
        [Display(Name = "Site Package Version")]
        public string SitePackageVersion { get; init; } = "1.5.35";
        [Display(Name = "Site Package Filename")]
        public string SitePackageFilename { get; init; } = "galdevo-v1.5.35-real-desktop-feature-review-results-boundary.zip";
        [Display(Name = "Connector Package Version")]
        public string ConnectorPackageVersion { get; init; } = "0.1.0.post1";
        [Display(Name = "Connector Source Path")]
        public string ConnectorSourcePath { get; init; } = "tools/solvelia-talisman-galdevo-python-client";
        [Display(Name = "MySQL Schema Path")]
        public string MySqlSchemaPath { get; init; } = "tools/solvelia-talisman-galdevo-python-client/schema/mysql.sql";
        [Display(Name = "Client Base URL")]
        public string ClientBaseUrl { get; init; } = "http://client-site.example";
        [Display(Name = "Hub Base URL")]
        public string HubBaseUrl { get; init; } = "https://hub-site.example/wp-json/solvelia-talisman/v1";
        /// <summary>
        /// The list defaults are empty rather than null, so callers can enumerate them without a
        /// null check unless an initializer sets null on purpose.
        /// </summary>
        [Display(Name = "Protected Anchors")]
        public IReadOnlyList<SolveliaTalismanProtectedAnchorSnapshot> ProtectedAnchors { get; init; } = Array.Empty<SolveliaTalismanProtectedAnchorSnapshot>();
        [Display(Name = "Required Endpoints")]
        public IReadOnlyList<SolveliaTalismanEndpointSnapshot> RequiredEndpoints { get; init; } = Array.Empty<SolveliaTalismanEndpointSnapshot>();
        [Display(Name = "Required For External Connector Token Scopes")]
        public IReadOnlyList<string> RequiredTokenScopes { get; init; } = Array.Empty<string>();
        [Display(Name = "Required MySQL Tables")]
        public IReadOnlyList<string> RequiredMySqlTables { get; init; } = Array.Empty<string>();
        /// <summary>
        /// Unlike the lists, which share the cached empty array, each instance gets its own new
        /// empty dictionary.
        /// </summary>
        [Display(Name = "Four Lane Boundary")]
        public IReadOnlyDictionary<string, string> FourLaneBoundary { get; init; } = new Dictionary<string, string>();
        [Display(Name = "Does Not Claim")]
        public IReadOnlyList<string> DoesNotClaim { get; init; } = Array.Empty<string>();
        /// <summary>
        /// All nine flags default to false, so a flag left out of the initializer reads as the
        /// desktop not doing that thing.
        /// </summary>
        [Display(Name = "Connector Vendored")]
        public bool ConnectorVendored { get; init; }
        [Display(Name = "Desktop Runs Hub Sync")]
        public bool DesktopRunsHubSync { get; init; }
        [Display(Name = "Desktop Connects To MySQL")]
        public bool DesktopConnectsToMySql { get; init; }
        [Display(Name = "Desktop Validates SOLVELIA Token")]
        public bool DesktopValidatesSolveliaToken { get; init; }
        [Display(Name = "Desktop Accesses Wp Admin")]
        public bool DesktopAccessesWpAdmin { get; init; }
        [Display(Name = "Desktop Mutates Protected Anchors")]
        public bool DesktopMutatesProtectedAnchors { get; init; }
        [Display(Name = "Desktop Executes Commands")]
        public bool DesktopExecutesCommands { get; init; }
        [Display(Name = "Desktop Certifies Runtime Safety")]
        public bool DesktopCertifiesRuntimeSafety { get; init; }
        [Display(Name = "Desktop Infers Human Approval")]
        public bool DesktopInfersHumanApproval { get; init; }
        /// <summary>
        /// These summary texts also default to empty strings rather than null.
        /// </summary>
        [Display(Name = "Local Evidence Path")]
        public string LocalEvidencePath { get; init; } = string.Empty;
        [Display(Name = "Status Summary")]
        public string StatusSummary { get; init; } = string.Empty;
        [Display(Name = "Runtime Boundary Summary")]
        public string RuntimeBoundarySummary { get; init; } = string.Empty;
        [Display(Name = "Next Safe Action")]
        public string NextSafeAction { get; init; } = string.Empty;
    }
}
