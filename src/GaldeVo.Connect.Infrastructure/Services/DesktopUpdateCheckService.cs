using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Reads the public desktop release feed once at launch and compares its version with the running
/// one. The feed is a JSON object with version, phase, releaseName, installerArtifactPath and
/// installerSha256. A feed that cannot be read or parsed gives an Unavailable result rather than
/// an exception; only the caller's cancellation throws. Nothing is downloaded or installed.
/// </summary>
public sealed class DesktopUpdateCheckService : IDesktopUpdateCheckService
{
    /// <summary>
    /// The parameterless path reuses one process-wide HttpClient, like the other remote clients.
    /// </summary>
    private static readonly HttpClient SharedHttpClient = new();
    /// <summary>
    /// The feed address is fixed, and SourceUri always reports it.
    /// </summary>
    private static readonly Uri FeedUri = new("https://downloads.example/galdevo-connect/desktop/latest.json");

    private readonly IUtcClock clock;
    private readonly IAuditLog auditLog;
    private readonly HttpClient httpClient;

    public DesktopUpdateCheckService(IUtcClock clock, IAuditLog auditLog)
        : this(clock, auditLog, SharedHttpClient)
    {
    }

    public DesktopUpdateCheckService(IUtcClock clock, IAuditLog auditLog, HttpClient httpClient)
    {
        this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        this.auditLog = auditLog ?? throw new ArgumentNullException(nameof(auditLog));
        this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    public async Task<DesktopUpdateCheckResult> CheckForUpdatesOnLaunchAsync(
        string currentVersion,
        CancellationToken cancellationToken = default)
    {
        // The clock is read once, and that time stamps both the result and any audit event.
        var checkedUtc = clock.UtcNow();
        // The result is stamped before any check, so Unavailable results still carry the time, the
        // source and the running version. A null version becomes an empty string.
        var result = new DesktopUpdateCheckResult
        {
            CheckedUtc = checkedUtc,
            SourceUri = FeedUri.AbsoluteUri,
            CurrentVersion = currentVersion ?? string.Empty
        };
        // Version.TryParse needs two to four numeric parts, so "1" or "1.2.3-beta" end here
        // without any network call.
        if (!Version.TryParse(currentVersion, out var current))
        {
            return Unavailable(result, "The running version could not be read as a version number.");
        }

        JsonElement feed;
        // EnsureSuccessStatusCode turns a non-2xx status into HttpRequestException. An HttpClient
        // timeout arrives as TaskCanceledException while the caller's token is not cancelled, so
        // it also gives Unavailable. Caller cancellation and any other exception propagate.
        try
        {
            using var response = await httpClient.GetAsync(FeedUri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            using var document = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
            // Clone detaches the root from the document, which is disposed when this block ends.
            // Without it, later reads would hit a disposed document.
            feed = document.RootElement.Clone();
        }
        catch (Exception exception) when (
            exception is HttpRequestException or JsonException
            || (exception is TaskCanceledException && !cancellationToken.IsCancellationRequested))
        {
            // Only the exception type name goes into the finding, never its message.
            return Unavailable(result, $"The release feed could not be read: {exception.GetType().Name}.");
        }

        // A missing, non-string or unparsable version reads as empty here and fails TryParse. A
        // numeric JSON value such as 2 is not accepted.
        if (!Version.TryParse(ReadString(feed, "version"), out var published))
        {
            return Unavailable(result, "The release feed did not name a version.");
        }

        // The comparison is numeric per part, so 1.10 > 1.9. Undefined parts compare as lower, so
        // a feed at 1.2.0 counts as newer than a running 1.2.
        var updateAvailable = published > current;
        result = result with
        {
            PublicVersion = published.ToString(),
            PublicPhase = ReadString(feed, "phase"),
            PublicReleaseName = ReadString(feed, "releaseName"),
            InstallerArtifactPath = ReadString(feed, "installerArtifactPath"),
            InstallerSha256 = ReadString(feed, "installerSha256"),
            UpdateAvailable = updateAvailable,
            State = (updateAvailable ? ClientReadinessCompatibilityState.UpdateAvailable : ClientReadinessCompatibilityState.Current).ToString(),
            Findings = [updateAvailable ? $"Version {published} is published; this app runs {current}." : $"Version {current} is current."]
        };
        // Only a newer release is audited. Current and Unavailable results leave no record.
        if (updateAvailable)
        {
            await auditLog.AppendAsync(
                AuditEvent.Create(
                    AuditEventType.DesktopUpdateAvailable,
                    "GaldeVo Connect Update Check",
                    checkedUtc,
                    string.Empty,
                    ApprovalDecision.Reviewed,
                    "A newer public desktop release was found.",
                    "Public release metadata only.",
                    new Dictionary<string, string>
                    {
                        ["currentVersion"] = result.CurrentVersion,
                        ["publicVersion"] = result.PublicVersion,
                        ["sourceUri"] = result.SourceUri
                    }),
                cancellationToken).ConfigureAwait(false);
        }

        return result;
    }

    private static DesktopUpdateCheckResult Unavailable(DesktopUpdateCheckResult result, string finding) =>
        result with
        {
            State = ClientReadinessCompatibilityState.Unavailable.ToString(),
            Findings = [finding]
        };

    /// <summary>
    /// A root that is not an object, an absent property, or a non-string value all give an empty
    /// string instead of throwing.
    /// </summary>
    private static string ReadString(JsonElement feed, string propertyName) =>
        feed.ValueKind == JsonValueKind.Object
        && feed.TryGetProperty(propertyName, out var value)
        && value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? string.Empty
            : string.Empty;
}
