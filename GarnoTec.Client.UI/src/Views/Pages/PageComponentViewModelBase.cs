/*
 * Lets a component react only while a page of type T is shown. A page-change message sets the
 * active flag. The first activation calls OnFirstLoad and later ones call OnPageChanged.
 * Path-change messages call OnPathChanged only while the component is active.
 */
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages;

namespace GarnoTec.Client.UI.Views.Pages;

public class PageComponentViewModelBase<T> : ComponentViewModelBase, IRecipient<PageChangedMessage>, IRecipient<PathChangedMessage>
    where T : PageViewModelBase
{
    protected volatile bool _isFirstLoad = true;
    protected volatile bool _isActive;

    public void Receive(PageChangedMessage message)
    {
        _isActive = message.NewPage is T;

        if (!_isActive)
        {
            return; // skip if not active
        }

        if (_isFirstLoad)
        {
            OnFirstLoad();
            // The flag is cleared only after OnFirstLoad returns, so if it throws, the next
            // activation retries the first load.
            _isFirstLoad = false;
            return;
        }

        OnPageChanged();
    }

    public void Receive(PathChangedMessage message)
    {
        if (!_isActive) return; // Skip if not active
        OnPathChanged();
    }

    protected virtual void OnFirstLoad() { }

    protected virtual void OnPageChanged() { }

    protected virtual void OnPathChanged() { }
}
