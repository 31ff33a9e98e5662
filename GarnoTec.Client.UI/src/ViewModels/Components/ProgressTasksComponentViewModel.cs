/*
 * Holds two bound lists of running tasks, short info tasks and progress tasks, and exposes their
 * combined count. Attaching a task wraps it in an item view model, places it in its list and
 * starts it. Each task's end callback removes its item on the UI thread. Collection listeners
 * raise a change for the count whenever either list gains or loses an item.
 */
using Avalonia.Collections;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.ViewModels.Items.Tasks;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;
using System;
using System.Collections.Specialized;

namespace GarnoTec.Client.UI.ViewModels.Components;

public sealed partial class ProgressTasksComponentViewModel : ComponentViewModelBase
{
    [ObservableProperty] private AvaloniaList<InfoTaskItemViewModel> _infoTasks = new();
    [ObservableProperty] private AvaloniaList<ProgressTaskItemViewModel> _progressTasks = new();
    /// <summary>
    /// A computed sum with no backing field, so changes to it are raised by hand from the
    /// collection listeners.
    /// </summary>
    public int TasksCount => InfoTasks.Count + ProgressTasks.Count;

    public ProgressTasksComponentViewModel()
    {
        SetTasksCountListeners();
    }

    public void AttachInfoTask(InfoTask infoTask)
    {
        InfoTaskItemViewModel taskVm = new(infoTask);
        // Older items are popped and ended until at most five remain, so the list holds at most
        // six items once the new one is added.
        while (InfoTasks.Count > 5)
        {
            InfoTasks.Pop().End();
        }
        // The new item goes before the first item of equal or lower priority. For example, with
        // priorities [3, 2, 1] a new 2 gets index 1, giving [3, new 2, 2, 1]; with no such item it
        // is appended.
        var posForInfoTask = InfoTasks.FirstIndex(x => x.Priority <= taskVm.Priority);
        if (posForInfoTask < 0)
        {
            InfoTasks.Add(taskVm);
        }
        else
        {
            InfoTasks.Insert(posForInfoTask, taskVm);
        }
        // The task removes its own item when it ends; it ends on its own thread, and the list is
        // bound, so the removal is posted to the UI thread.
        taskVm.Start(() => Dispatcher.UIThread.Post(() => InfoTasks.Remove(taskVm)));
    }

    public void AttachProgressTask(ProgressTask progressTask)
    {
        ProgressTaskItemViewModel taskVm = new(progressTask);
        ProgressTasks.Add(taskVm);
        // Progress tasks have no size limit and are always appended, then removed on the UI thread
        // when they finish.
        taskVm.StartAndListen(() => Dispatcher.UIThread.Post(() => ProgressTasks.Remove(taskVm)));
    }

    private void SetTasksCountListeners()
    {
        // Only Add and Remove raise the count; a Reset, Replace or Move does not.
        NotifyCollectionChangedEventHandler handler = (_, args) =>
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                    OnPropertyChanged(nameof(TasksCount));
                    break;
            }
        };
        InfoTasks.CollectionChanged += handler;
        ProgressTasks.CollectionChanged += handler;
    }
}
