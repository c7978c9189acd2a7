/*
 * SkinCardItem fields are fixed at creation; only IsWorn raises change notifications, through the
 * Reactive attribute.
 */
using ReactiveUI.Fody.Helpers;

namespace Gml.Launcher.ViewModels.Pages;

public sealed class AddSkinCard
{
    public AddSkinCard()
    {
    }
}

public sealed class SkinCardItem : ReactiveUI.ReactiveObject
{
    public string Id { get; init; } = "";
    public string Url { get; init; } = "";
    public bool IsSlim { get; init; }
    public bool IsBase { get; init; }

    [Reactive] public bool IsWorn { get; set; }
}
