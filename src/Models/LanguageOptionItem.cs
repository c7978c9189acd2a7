using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Gml.Launcher.Models;

/// <summary>
/// A language in the settings list; IsSelected marks the one in use.
/// </summary>
public class LanguageOptionItem : ReactiveObject
{
    public LanguageOptionItem(Language language)
    {
        Language = language;
    }

    public Language Language { get; }
    [Reactive] public bool IsSelected { get; set; }
}
