/*
 * Contract for reading and saving the launcher settings, the offered languages and the memory
 * ceiling.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Gml.Launcher.Models;

namespace Gml.Launcher.Core.Services;

public interface ISettingsService
{
    Task<SettingsInfo> GetSettings();
    Task UpdateSettingsAsync(SettingsInfo settings);
    void UpdateInstallationDirectory(string? directory);
    IEnumerable<Language> GetAvailableLanguages();
    ulong GetMaxRam();
}
