// Stand-in for the MemoryEndpoints.com workspace memory API, a remote hosted service this project
// cannot reach. It keeps memory events in memory, per workspace. Workspaces and their keys come
// from configuration (Workspaces:<workspace-id>=<workspace-key>); a call is accepted only with the
// Bearer key of the workspace it names. It answers the two routes the connection test uses:
// memory-event submit and search (filtered by text, scope, scope id, memory type, tag and agent).
using System.Collections.Concurrent;
using System.Text.Json;

namespace GaldeVo.Connect.Stubs.MemoryEndpoints;

public static class MemoryEndpointsServer
{
    /// <summary>
    /// Starts the stand-in on the given URL (port 0 picks a free port; read it back from Urls),
    /// knowing the given workspace and its key.
    /// </summary>
    public static WebApplication Start(string url, string workspaceId, string workspaceKey)
    {
        var app = Create(["--urls", url, $"--Workspaces:{workspaceId}={workspaceKey}"]);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var keys = app.Configuration.GetSection("Workspaces").GetChildren().ToDictionary(entry => entry.Key, entry => entry.Value ?? string.Empty);
        var events = new ConcurrentQueue<MemoryEvent>();

        bool Authorized(HttpContext context, string workspaceId) =>
            keys.TryGetValue(workspaceId, out var key) && key.Length > 0
            && context.Request.Headers.Authorization.ToString() == "Bearer " + key;

        app.MapPost("/api/matm/memory-events/submit", (HttpContext context, JsonElement body) =>
        {
            string Text(string name) => body.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString()! : string.Empty;
            if (!Authorized(context, Text("workspaceId")))
            {
                return Results.Unauthorized();
            }

            var memoryEvent = new MemoryEvent(
                $"mem-{Guid.NewGuid():N}",
                Text("workspaceId"),
                Text("actorAgentId"),
                Text("scope"),
                Text("scopeId"),
                Text("memoryType"),
                Text("title"),
                Text("subject"),
                Text("summary"),
                Text("source"),
                Text("sourceRef"),
                body.TryGetProperty("tags", out var tags) && tags.ValueKind == JsonValueKind.Array
                    ? [.. tags.EnumerateArray().Select(tag => tag.GetString() ?? string.Empty)]
                    : []);
            events.Enqueue(memoryEvent);
            return Results.Json(new
            {
                ok = true,
                persisted = true,
                memoryEventId = memoryEvent.Id,
                @event = new
                {
                    eventId = memoryEvent.Id,
                    memoryEvent.WorkspaceId,
                    memoryEvent.ActorAgentId,
                    memoryEvent.Scope,
                    memoryEvent.ScopeId,
                    memoryEvent.MemoryType,
                    reviewStatus = "pending",
                    promotionState = "none",
                    valuesRedacted = true
                },
                valuesRedacted = true
            });
        });

        app.MapGet("/api/matm/search", (HttpContext context, string workspace_id, string? q, string? scope, string? scope_id, string? memory_type, string? tag, string? actor_agent_id) =>
        {
            if (!Authorized(context, workspace_id))
            {
                return Results.Unauthorized();
            }

            static bool Matches(string? filter, string value) => string.IsNullOrEmpty(filter) || string.Equals(filter, value, StringComparison.OrdinalIgnoreCase);
            var items = events
                .Where(item => item.WorkspaceId == workspace_id
                    && (string.IsNullOrEmpty(q) || item.Title.Contains(q, StringComparison.OrdinalIgnoreCase) || item.Summary.Contains(q, StringComparison.OrdinalIgnoreCase))
                    && Matches(scope, item.Scope)
                    && Matches(scope_id, item.ScopeId)
                    && Matches(memory_type, item.MemoryType)
                    && Matches(actor_agent_id, item.ActorAgentId)
                    && (string.IsNullOrEmpty(tag) || item.Tags.Contains(tag, StringComparer.OrdinalIgnoreCase)))
                .Select(item => new
                {
                    id = item.Id,
                    memoryEventId = item.Id,
                    item.Scope,
                    item.ScopeId,
                    item.MemoryType,
                    item.Subject,
                    item.Title,
                    item.Summary,
                    item.Source,
                    item.SourceRef,
                    item.ActorAgentId,
                    item.Tags
                })
                .ToArray();
            return Results.Json(new { ok = true, count = items.Length, items, valuesRedacted = true });
        });
        return app;
    }

    private sealed record MemoryEvent(
        string Id,
        string WorkspaceId,
        string ActorAgentId,
        string Scope,
        string ScopeId,
        string MemoryType,
        string Title,
        string Subject,
        string Summary,
        string Source,
        string SourceRef,
        string[] Tags);
}
