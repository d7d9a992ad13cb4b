using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.Services;

/// <summary>
/// The App's name for the settings store: the same load and save as Core's ISettingsStore.
/// </summary>
public interface ISettingsService : ISettingsStore;
