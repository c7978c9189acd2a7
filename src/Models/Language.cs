using System.Globalization;

namespace Gml.Launcher.Models;

/// <summary>
/// A language the launcher offers: its own name, its flag and its culture.
/// </summary>
public record Language(string Name, string IconPath, CultureInfo Culture);
