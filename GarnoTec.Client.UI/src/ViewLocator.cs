/*
 * Picks a view for any ViewModelBase by rewriting its type name; names that resolve to no type
 * yield a placeholder text block.
 */
namespace GarnoTec.Client.UI;

using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Views;

public class ViewLocator : IDataTemplate
{
    public Control Build(object data)
    {
        string name = data.GetType().FullName!.Replace("ViewModel", "View");
        // Example: "A.ViewModels.MainViewModel" becomes "A.Views.MainView", and dropping the last
        // four characters leaves "A.Views.Main".
        Type? type = Type.GetType(name[..^4]);
        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }

        return new TextBlock { Text = "Not Found: " + name[..^4] };
    }

    public bool Match(object data)
    {
        return data is ViewModelBase;
    }
}
