/*
 * Works out how the app starts on the chat route from a local model registry. Create passes the
 * registry and its ActiveEntryId to LocalChatModelSelectionDisplayProjection.Create, and the entry
 * ID that call returns decides whether chat is enabled and model setup hidden.
 * FailClosedModelSetup builds the disabled state without reading any registry. Both factories set
 * RouteKey to ChatRouteKey.
 */
using System;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelStartupRouteProjection
{
    public const string ChatRouteKey = "Chat";
    public const string ModelsRouteKey = "Models";

    [System.ComponentModel.DataAnnotations.Display(Name = "Route Key")]
    public string RouteKey { get; init; } = ChatRouteKey;

    [System.ComponentModel.DataAnnotations.Display(Name = "Chat Window Enabled")]
    public bool ChatWindowEnabled { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Model Setup Visible")]
    public bool ModelSetupVisible { get; init; } = true;

    [System.ComponentModel.DataAnnotations.Display(Name = "Active Model Entry ID")]
    public string ActiveModelEntryId { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Active Model Name")]
    public string ActiveModelName { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Verified Model Count")]
    public int VerifiedModelCount { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Startup Status")]
    public string StartupStatus { get; init; } =
        "Chat is visible first. Choose or activate a verified local model before entering a prompt.";

    public static LocalModelStartupRouteProjection Create(LocalModelRegistryDocument registry)
    {
        ArgumentNullException.ThrowIfNull(registry);

        // The selection projection decides which entry counts as active. The branch below tests
        // the ID it returns, not registry.ActiveEntryId itself.
        var activeModelSelection = LocalChatModelSelectionDisplayProjection.Create(
            registry,
            registry.ActiveEntryId);

        // An entry ID that is empty or only whitespace counts as no active model, so chat stays
        // disabled.
        if (!string.IsNullOrWhiteSpace(activeModelSelection.ActiveModelEntryId))
        {
            return new LocalModelStartupRouteProjection
            {
                RouteKey = ChatRouteKey,
                ChatWindowEnabled = true,
                ModelSetupVisible = false,
                ActiveModelEntryId = activeModelSelection.ActiveModelEntryId,
                ActiveModelName = activeModelSelection.ActiveModelName,
                VerifiedModelCount = activeModelSelection.VerifiedModelCount,
                StartupStatus = $"Chat is ready with {activeModelSelection.ActiveModelSummary}."
            };
        }

        // ActiveModelEntryId and ActiveModelName keep their empty defaults here.
        // VerifiedModelCount is still copied, so a registry with, say, 3 verified models and none
        // active reports 3 with chat disabled.
        return new LocalModelStartupRouteProjection
        {
            RouteKey = ChatRouteKey,
            ChatWindowEnabled = false,
            ModelSetupVisible = true,
            VerifiedModelCount = activeModelSelection.VerifiedModelCount,
            StartupStatus = "Chat is visible first. Choose or activate a verified local model before entering a prompt."
        };
    }

    /// <summary>
    /// No registry is read, so VerifiedModelCount stays 0 and both active-model fields stay empty.
    /// </summary>
    public static LocalModelStartupRouteProjection FailClosedModelSetup()
        => new()
        {
            RouteKey = ChatRouteKey,
            ChatWindowEnabled = false,
            ModelSetupVisible = true,
            StartupStatus = "Chat is visible first, but entering prompts stays disabled until model readiness can be checked."
        };
}
