// Stands in for ReactiveUI.Fody.Helpers' ReactiveAttribute: marks an auto-property whose setter the ReactiveUI.Fody weaver rewrites to RaiseAndSetIfChanged.
using System;

namespace ReactiveUI.Fody.Helpers;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ReactiveAttribute : Attribute
{
}
