/*
 * Maps each ViewModelBase instance to a view by deriving a type name from its full name and
 * creating that type through reflection, falling back to a text block that names the missing type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Oblevan.Desktop.ViewModels;

namespace Oblevan.Desktop;

[RequiresUnreferencedCode(
    "Default implementation of ViewLocator involves reflection which may be trimmed away.",
    Url = "https://docs.avaloniaui.net/docs/concepts/view-locator")]
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null) return null;
        // Every "ViewModel" in the full name is replaced, so
        // Oblevan.Desktop.ViewModels.FooViewModel maps to Oblevan.Desktop.Views.FooView.
        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        // An unqualified type name is looked up only in the calling assembly and the core library,
        // so views outside this assembly yield the fallback.
        var type = Type.GetType(name);
        if (type != null) return (Control)Activator.CreateInstance(type)!;
        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data) => data is ViewModelBase;
}
