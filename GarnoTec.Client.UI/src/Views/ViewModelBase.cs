/*
 * Base for view models, giving subclasses property change notification through ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace GarnoTec.Client.UI.Views;

public abstract class ViewModelBase : ObservableObject
{
    protected ViewModelBase() {}
}
