using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Tests.Core;

public sealed class PermissionRequestValidatorTests
{
    /// <summary>
    /// Offset zero, so the baseline passes the createdUtc check. The createdUtc case swaps in a +2h
    /// offset.
    /// </summary>
    private static readonly DateTimeOffset Created = new(2025, 1, 2, 3, 4, 5, TimeSpan.Zero);

    /// <summary>
    /// A baseline that passes validation. Each theory case changes it in one place.
    /// </summary>
    private static LocalPermissionRequest FolderRequest() => new()
    {
        RequestId = "req-1",
        CreatedUtc = Created,
        ExpiresUtc = Created.AddMinutes(15),
        RequestType = "folder.read",
        Scope = new FolderReadScope { FolderPath = @"C:\Users\owner\Documents" },
    };

    [Fact]
    public void WellFormedRequestIsValid()
    {
        var result = PermissionRequestValidator.Validate(FolderRequest());

        // The errors go into the failure message, so a broken baseline shows why.
        Assert.True(result.IsValid, string.Join(" ", result.Errors));
        Assert.Empty(result.Errors);
    }

    /// <summary>
    /// The key picks the change to make. Assert.Contains compares whole list entries, so each
    /// message must match the validator's text exactly.
    /// </summary>
    public static TheoryData<string, string> MalformedFields() => new()
    {
        { "requestId", "requestId must be non-empty." },
        { "createdUtc", "createdUtc must be UTC." },
        { "expiresUtc", "expiresUtc must be after createdUtc." },
        { "requestType", "requestType must be non-empty." },
        { "command", "unknown command request types are blocked; use command.execution with a scoped local action." },
        { "cidr", "private-network CIDR scopes must not exist in this scaffold version." },
        { "scopeMismatch", "folder scope requires requestType folder.read." },
        { "rootFolder", "folder scope must not be root-only or drive-only." },
        { "localhostHost", "localhost scope must only allow localhost, 127.0.0.1, or [::1]." },
        { "approval", "command execution requests require explicit approval; protected remote desktop action requests require local approval policy evaluation." },
    };

    [Theory]
    [MemberData(nameof(MalformedFields))]
    public void EachMalformedFieldIsRefused(string field, string expectedError)
    {
        var request = FolderRequest();
        request = field switch
        {
            "requestId" => request with { RequestId = " " },
            "createdUtc" => request with { CreatedUtc = new DateTimeOffset(2025, 1, 2, 3, 4, 5, TimeSpan.FromHours(2)) },
            "expiresUtc" => request with { ExpiresUtc = Created },
            "requestType" => request with { RequestType = "" },
            "command" => request with { RequestType = "command.run" },
            "cidr" => request with { RequestType = "privateNetwork.cidr" },
            "scopeMismatch" => request with { RequestType = "localhost.fetch" },
            "rootFolder" => request with { Scope = new FolderReadScope { FolderPath = @"C:\" } },
            "localhostHost" => request with
            {
                RequestType = "localhost.fetch",
                Scope = new LocalhostFetchScope { Host = "example.org", Port = 8080, Path = "/api" },
            },
            "approval" => request with
            {
                RequestType = "command.execution",
                ApprovalRequired = false,
                Scope = new CommandExecutionScope
                {
                    LoadSessionId = "session-1",
                    WikiRootId = "wiki-1",
                    ActionId = "action-1",
                    GateReceiptSha256 = new string('a', 64),
                    OperatorReviewRequired = true,
                },
            },
            _ => throw new ArgumentOutOfRangeException(nameof(field)),
        };

        var result = PermissionRequestValidator.Validate(request);

        Assert.False(result.IsValid);
        Assert.Contains(expectedError, result.Errors);
    }
}
