/*
 * Avalonia user control whose constructor only builds its layout from markup.
 */
using Avalonia.Controls;
using Gml.Launcher.Models;
using ReactiveUI;

namespace Gml.Launcher.Views.Components;

public partial class FriendsComponent : UserControl
{
    public FriendsComponent()
    {
        this.InitializeComponent();
    }
}
