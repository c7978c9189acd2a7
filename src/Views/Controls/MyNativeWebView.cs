/*
 * An empty subclass of NativeWebView that adds no members or behaviour.
 */
namespace Gml.Launcher.Views.Controls;

using Avalonia.Controls;

public class MyNativeWebView : NativeWebView
{
}
