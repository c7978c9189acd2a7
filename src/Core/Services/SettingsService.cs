/*
 * Persists SettingsInfo as one entry in the storage service, and supplies the fixed language list
 * and the available memory in megabytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Gml.Launcher.Models;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// Keeps the settings in the storage service under "Settings".
/// </summary>
public class SettingsService : ISettingsService
{
    private const string Key = "Settings";
    private readonly IStorageService _storage;

    public SettingsService(IStorageService storage)
    {
        _storage = storage;
    }

    public async Task<SettingsInfo> GetSettings()
    {
        // With nothing saved or an unreadable entry, the defaults are a 900 by 600 window, not
        // full screen, dynamic RAM, a RAM value of 1024 and no language.
        return await _storage.GetAsync<SettingsInfo>(Key) ?? new SettingsInfo(900, 600, false, true, 1024, null);
    }

    public async Task UpdateSettingsAsync(SettingsInfo settings)
    {
        // The settings page rebuilds SettingsInfo from its own fields; the folder, set apart, stays.
        settings.InstallationDirectory ??= (await GetSettings()).InstallationDirectory;
        await _storage.SetAsync(Key, settings);
    }

    /// <summary>
    /// Reads, changes and saves the whole settings. A null directory keeps the stored folder,
    /// because UpdateSettingsAsync fills a null from storage. Being async void, it returns to the
    /// caller at the first await, before the save is done.
    /// </summary>
    public async void UpdateInstallationDirectory(string? directory)
    {
        var settings = await GetSettings();
        settings.InstallationDirectory = directory;
        await UpdateSettingsAsync(settings);
    }

    public IEnumerable<Language> GetAvailableLanguages()
    {
        return new[]
        {
            new Language("Русский", "Assets/Images/Flags/ru.svg", new CultureInfo("ru-RU")),
            new Language("English", "Assets/Images/Flags/en.svg", new CultureInfo("en-US")),
            new Language("Українська", "Assets/Images/Flags/uk.svg", new CultureInfo("uk-UA"))
        };
    }

    public ulong GetMaxRam()
    {
        // The memory the GC reports as available, from bytes to MB: 17179869184 bytes gives 16384.
        return (ulong)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024 / 1024);
    }
}
