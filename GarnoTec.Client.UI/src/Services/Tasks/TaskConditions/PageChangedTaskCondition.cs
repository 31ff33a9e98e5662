/*
 * Reports whether the newly shown page is of type TPage, raising ActiveStatusChanged with true or
 * false on every page-change message.
 */
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages;

namespace GarnoTec.Client.UI.Services.Tasks.TaskConditions;

public sealed class PageChangedTaskCondition<TPage> : ITaskCondition
{
	public event Action<bool>? ActiveStatusChanged;

	public PageChangedTaskCondition()
	{
		// The messenger holds this recipient weakly, so the condition stops receiving once nothing
		// else references it.
		WeakReferenceMessenger.Default.Register<PageChangedMessage>(this, (_, msg) =>
		{
			ActiveStatusChanged?.Invoke(msg.NewPage is TPage);
		});
	}
}
