/*
 * Validates local permission requests, collecting every failed rule into one list instead of
 * stopping at the first. Validate checks the identifier and UTC timestamps, then the request type,
 * then dispatches on the scope's runtime type to a scope check that also insists the request type
 * matches that scope. Command execution and remote desktop action requests additionally need
 * ApprovalRequired set. Each scope check has a public overload returning its own ValidationResult
 * and a private overload that appends to a shared list, which is how Validate composes them.
 */
using System.Text.RegularExpressions;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public static partial class PermissionRequestValidator
{
    /// <summary>
    /// Host strings accepted for localhost fetches, matched exactly but case-insensitively; the
    /// IPv6 loopback must be written in brackets, so "::1" alone is rejected.
    /// </summary>
    private static readonly string[] AllowedLocalhostHosts =
    [
        "localhost",
        "127.0.0.1",
        "[::1]",
    ];

    /// <summary>
    /// Only a null request throws; every other problem becomes an error message, and Success is
    /// returned only when the list stays empty.
    /// </summary>
    public static ValidationResult Validate(LocalPermissionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(request.RequestId))
        {
            errors.Add("requestId must be non-empty.");
        }

        // Both timestamps need a zero offset, checked separately so each can report its own error.
        if (request.CreatedUtc.Offset != TimeSpan.Zero)
        {
            errors.Add("createdUtc must be UTC.");
        }

        if (request.ExpiresUtc.Offset != TimeSpan.Zero)
        {
            errors.Add("expiresUtc must be UTC.");
        }

        // DateTimeOffset comparison is by instant, so an expiry equal to the creation time fails
        // as well as one before it.
        if (request.ExpiresUtc <= request.CreatedUtc)
        {
            errors.Add("expiresUtc must be after createdUtc.");
        }

        // Both checks run even when the type is invalid, so one bad request can report a type
        // error and a scope mismatch together.
        ValidateRequestType(request.RequestType, errors);
        ValidateScope(request.Scope, request.RequestType, errors);

        // Request type names are compared case-insensitively here and in the scope checks.
        if (string.Equals(request.RequestType, "command.execution", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(request.RequestType, "remote.desktopAction", StringComparison.OrdinalIgnoreCase))
        {
            if (!request.ApprovalRequired)
            {
                errors.Add("command execution requests require explicit approval; protected remote desktop action requests require local approval policy evaluation.");
            }
        }

        return errors.Count == 0
            ? ValidationResult.Success()
            : ValidationResult.Failure(errors);
    }

    public static ValidationResult ValidateRequestType(string requestType)
    {
        var errors = new List<string>();
        ValidateRequestType(requestType, errors);
        return errors.Count == 0
            ? ValidationResult.Success()
            : ValidationResult.Failure(errors);
    }

    /// <summary>
    /// An empty type adds one error and stops. Otherwise any type containing "command" must be
    /// exactly "command.execution", so "command.run" is blocked while "Command.Execution" passes.
    /// Any type mentioning "cidr" or "subnet" anywhere is blocked, and both errors can be added for
    /// the same type.
    /// </summary>
    private static void ValidateRequestType(string requestType, List<string> errors)
    {
        if (string.IsNullOrWhiteSpace(requestType))
        {
            errors.Add("requestType must be non-empty.");
            return;
        }

        if (requestType.Contains("command", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(requestType, "command.execution", StringComparison.OrdinalIgnoreCase))
        {
            errors.Add("unknown command request types are blocked; use command.execution with a scoped local action.");
        }

        if (string.Equals(requestType, "privateNetwork.cidr", StringComparison.OrdinalIgnoreCase) ||
            requestType.Contains("cidr", StringComparison.OrdinalIgnoreCase) ||
            requestType.Contains("subnet", StringComparison.OrdinalIgnoreCase))
        {
            errors.Add("private-network CIDR scopes must not exist in this scaffold version.");
        }
    }

    /// <summary>
    /// Matches on the scope's runtime type; a null scope matches none of the type patterns and
    /// falls to the default error. A scope of the right kind with the wrong request type gets the
    /// mismatch error and is still validated in full.
    /// </summary>
    private static void ValidateScope(LocalPermissionScope scope, string requestType, List<string> errors)
    {
        switch (scope)
        {
            case FolderReadScope folder:
                if (!string.Equals(requestType, "folder.read", StringComparison.OrdinalIgnoreCase))
                {
                    errors.Add("folder scope requires requestType folder.read.");
                }

                ValidateFolderScope(folder, errors);
                break;

            case LocalhostFetchScope localhost:
                if (!string.Equals(requestType, "localhost.fetch", StringComparison.OrdinalIgnoreCase))
                {
                    errors.Add("localhost scope requires requestType localhost.fetch.");
                }

                ValidateLocalhostScope(localhost, errors);
                break;

            case CommandExecutionScope command:
                if (!string.Equals(requestType, "command.execution", StringComparison.OrdinalIgnoreCase))
                {
                    errors.Add("command execution scope requires requestType command.execution.");
                }

                ValidateCommandExecutionScope(command, errors);
                break;

            case RemoteDesktopActionScope desktop:
                if (!string.Equals(requestType, "remote.desktopAction", StringComparison.OrdinalIgnoreCase))
                {
                    errors.Add("remote desktop action scope requires requestType remote.desktopAction.");
                }

                ValidateRemoteDesktopActionScope(desktop, errors);
                break;

            default:
                errors.Add("unsupported local permission scope.");
                break;
        }
    }

    public static ValidationResult ValidateFolderScope(FolderReadScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        var errors = new List<string>();
        ValidateFolderScope(scope, errors);
        return errors.Count == 0 ? ValidationResult.Success() : ValidationResult.Failure(errors);
    }

    private static void ValidateFolderScope(FolderReadScope scope, List<string> errors)
    {
        var folder = scope.FolderPath?.Trim() ?? string.Empty;

        if (folder.Length == 0)
        {
            errors.Add("folder scope must not be empty.");
            return;
        }

        if (IsDriveOnly(folder) || IsRootOnly(folder))
        {
            errors.Add("folder scope must not be root-only or drive-only.");
        }

        if (CidrPattern().IsMatch(folder))
        {
            errors.Add("private-network CIDR scopes must not exist in this scaffold version.");
        }
    }

    public static ValidationResult ValidateLocalhostScope(LocalhostFetchScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        var errors = new List<string>();
        ValidateLocalhostScope(scope, errors);
        return errors.Count == 0 ? ValidationResult.Success() : ValidationResult.Failure(errors);
    }

    /// <summary>
    /// The checks are independent, so a bad host, port and path each add their own error.
    /// </summary>
    private static void ValidateLocalhostScope(LocalhostFetchScope scope, List<string> errors)
    {
        if (!AllowedLocalhostHosts.Contains(scope.Host, StringComparer.OrdinalIgnoreCase))
        {
            errors.Add("localhost scope must only allow localhost, 127.0.0.1, or [::1].");
        }

        if (scope.Port is < 1 or > 65535)
        {
            errors.Add("localhost port must be 1-65535.");
        }

        if (string.IsNullOrWhiteSpace(scope.Path) || !scope.Path.StartsWith("/", StringComparison.Ordinal))
        {
            errors.Add("localhost path must be a non-empty absolute path prefix.");
        }

        var authority = $"{scope.Host}:{scope.Port}{scope.Path}";
        if (CidrPattern().IsMatch(authority))
        {
            errors.Add("private-network CIDR scopes must not exist in this scaffold version.");
        }
    }

    public static ValidationResult ValidateCommandExecutionScope(CommandExecutionScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        var errors = new List<string>();
        ValidateCommandExecutionScope(scope, errors);
        return errors.Count == 0 ? ValidationResult.Success() : ValidationResult.Failure(errors);
    }

    /// <summary>
    /// All four identifiers are checked independently. OperatorReviewRequired must be true on the
    /// scope itself, separate from the request-level ApprovalRequired checked in Validate.
    /// </summary>
    private static void ValidateCommandExecutionScope(CommandExecutionScope scope, List<string> errors)
    {
        ValidateStableToken(scope.LoadSessionId, "command execution scope loadSessionId", errors);
        ValidateStableToken(scope.WikiRootId, "command execution scope wikiRootId", errors);
        ValidateStableToken(scope.ActionId, "command execution scope actionId", errors);
        ValidateSha256(scope.GateReceiptSha256, "command execution scope gateReceiptSha256", errors);

        if (!scope.OperatorReviewRequired)
        {
            errors.Add("command execution scope requires operator review.");
        }
    }

    public static ValidationResult ValidateRemoteDesktopActionScope(RemoteDesktopActionScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        var errors = new List<string>();
        ValidateRemoteDesktopActionScope(scope, errors);
        return errors.Count == 0 ? ValidationResult.Success() : ValidationResult.Failure(errors);
    }

    /// <summary>
    /// StepCount must be 1 to 20, and ActionTypes must hold exactly one supported entry per step.
    /// Target app IDs and category IDs may each number at most StepCount, must be unique under
    /// ordinal comparison, and must pass the safe-app check or appear in the category catalog.
    /// Example: StepCount 3 with target app IDs "a" and "a" fails the uniqueness test, since
    /// Distinct yields 1 against a count of 2.
    /// </summary>
    private static void ValidateRemoteDesktopActionScope(RemoteDesktopActionScope scope, List<string> errors)
    {
        ValidateStableToken(scope.RemoteSessionId, "remote desktop action scope remoteSessionId", errors);
        ValidateStableToken(scope.InstructionId, "remote desktop action scope instructionId", errors);
        ValidateSha256(scope.InstructionSha256, "remote desktop action scope instructionSha256", errors);

        if (scope.StepCount is < 1 or > 20)
        {
            errors.Add("remote desktop action scope stepCount must be 1-20.");
        }

        if (scope.ActionTypes.Count != scope.StepCount)
        {
            errors.Add("remote desktop action scope actionTypes must contain exactly one entry per step.");
        }

        if (scope.ActionTypes.Any(actionType => !DorteRioDesktopActionPolicy.IsSupportedActionType(actionType)))
        {
            errors.Add("remote desktop action scope contains an unsupported action type.");
        }

        if (scope.TargetAppIds.Count > scope.StepCount ||
            scope.TargetAppIds.Any(appId => !LocalTrustedAutoApprovalPolicy.IsSafeAppId(appId)) ||
            scope.TargetAppIds.Distinct(StringComparer.Ordinal).Count() != scope.TargetAppIds.Count)
        {
            errors.Add("remote desktop action scope targetAppIds must contain unique safe executable identifiers.");
        }

        // Rebuilt from the catalog on every call; with ordinal comparison, a category ID that
        // differs only in case counts as unknown.
        var knownCategories = LocalTrustedAutoApprovalPolicy.CategoryCatalog
            .Select(category => category.CategoryId)
            .ToHashSet(StringComparer.Ordinal);
        if (scope.TargetCategoryIds.Count > scope.StepCount ||
            scope.TargetCategoryIds.Any(categoryId => !knownCategories.Contains(categoryId)) ||
            scope.TargetCategoryIds.Distinct(StringComparer.Ordinal).Count() != scope.TargetCategoryIds.Count)
        {
            errors.Add("remote desktop action scope targetCategoryIds must contain unique known local risk categories.");
        }

        // Claiming that every target is resolved requires at least one app or category target to
        // back it.
        if (scope.AllTargetsResolved && scope.TargetAppIds.Count == 0 && scope.TargetCategoryIds.Count == 0)
        {
            errors.Add("remote desktop action scope marked all targets resolved but contains no trusted target.");
        }
    }

    /// <summary>
    /// Checks the trimmed value. Null or blank adds one error and stops; otherwise a length over
    /// 128 and characters outside ASCII letters, digits, '.', '_', ':' and '-' are reported
    /// separately, so a 130-character token containing a space gets two errors.
    /// </summary>
    private static void ValidateStableToken(string? value, string label, List<string> errors)
    {
        var trimmed = value?.Trim() ?? string.Empty;
        if (trimmed.Length == 0)
        {
            errors.Add($"{label} must be non-empty.");
            return;
        }

        if (trimmed.Length > 128)
        {
            errors.Add($"{label} must be 128 characters or less.");
        }

        if (!StableTokenPattern().IsMatch(trimmed))
        {
            errors.Add($"{label} must use letters, digits, '.', '_', ':' or '-'.");
        }
    }

    /// <summary>
    /// After trimming, the value must be exactly 64 hexadecimal characters in either case; a
    /// 63-character value or one with a prefix fails.
    /// </summary>
    private static void ValidateSha256(string? value, string label, List<string> errors)
    {
        var trimmed = value?.Trim() ?? string.Empty;
        if (trimmed.Length == 0)
        {
            errors.Add($"{label} must be non-empty.");
            return;
        }

        if (!Sha256Pattern().IsMatch(trimmed))
        {
            errors.Add($"{label} must be a 64-character SHA-256 hex value.");
        }
    }

    private static bool IsDriveOnly(string path) => DriveOnlyPattern().IsMatch(path);

    /// <summary>
    /// Checks the raw path for a single slash or backslash and the normalized form for emptiness,
    /// so "//" or "\\\\" also count as root-only.
    /// </summary>
    private static bool IsRootOnly(string path)
    {
        var normalized = path.Replace('\\', '/').TrimEnd('/');
        return path == "/" || path == "\\" || normalized.Length == 0;
    }

    [GeneratedRegex(@"^[A-Za-z]:[\\/]?$")]
    private static partial Regex DriveOnlyPattern();

    [GeneratedRegex(@"\b(?:10|172\.(?:1[6-9]|2[0-9]|3[0-1])|192\.168|127)\.[0-9.]+/[0-9]{1,2}\b")]
    private static partial Regex CidrPattern();

    [GeneratedRegex(@"^[A-Za-z0-9._:-]+$")]
    private static partial Regex StableTokenPattern();

    [GeneratedRegex("^[a-fA-F0-9]{64}$")]
    private static partial Regex Sha256Pattern();
}
