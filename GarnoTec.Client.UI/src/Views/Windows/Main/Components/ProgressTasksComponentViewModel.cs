/*
 * Keeps two lists of task items bound to a panel, info notices and progress tasks, plus their
 * combined TasksCount. Each attach method wraps a task in an item view model, adds it and starts
 * it with a callback that removes the item when it finishes. The constructor hooks one
 * collection-change handler onto both lists so that TasksCount is re-announced.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Collections;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Views.Pages;
using GarnoTec.Client.UI.Views.Windows.Main.Components.Tasks;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Models;

namespace GarnoTec.Client.UI.Views.Windows.Main.Components
{
    public sealed partial class ProgressTasksComponentViewModel : ComponentViewModelBase
    {
        /// <summary>
        /// Computed on each read; the change notification comes from the collection handler, not
        /// from this getter.
        /// </summary>
        public int TasksCount { get { return InfoTasks.Count + ProgressTasks.Count; } }

        [ObservableProperty]
        private AvaloniaList<InfoTaskItemViewModel> _infoTasks = new();


        [ObservableProperty]
        private AvaloniaList<ProgressTaskItemViewModel> _progressTasks = new();

        public ProgressTasksComponentViewModel()
        {
            SetTasksCountListeners();
        }

        /// <summary>
        /// The lists are bound to the panel, so they change on the UI thread only: attaching from
        /// another thread is posted there, and so is the removal when an item ends (its own thread).
        /// </summary>
        public void AttachInfoTask(InfoTask infoTask)
        {
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => AttachInfoTask(infoTask));
                return;
            }
            InfoTaskItemViewModel taskVm = new(infoTask);

            while (InfoTasks.Count > 5) InfoTasks.Pop().End();

            // The list stays in descending priority order. The new item goes before the first item
            // whose priority is equal or lower, so it leads its equals. For example, priorities
            // 3,2,1 plus a new 2 gives index 1; if no item qualifies, the new item is appended.
            int i = InfoTasks.FirstIndex(x => x.Priority <= taskVm.Priority);
            if (i < 0) InfoTasks.Add(taskVm);
            else InfoTasks.Insert(i, taskVm);

            taskVm.Start(() => Dispatcher.UIThread.Post(() => InfoTasks.Remove(taskVm)));
        }

        public void AttachProgressTask(ProgressTask progressTask)
        {
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => AttachProgressTask(progressTask));
                return;
            }
            ProgressTaskItemViewModel taskVm = new(progressTask);
            ProgressTasks.Add(taskVm);
            taskVm.StartAndListen(() => Dispatcher.UIThread.Post(() => ProgressTasks.Remove(taskVm)));
        }

        private void SetTasksCountListeners()
        {
            NotifyCollectionChangedEventHandler onTasksChange = (_, args) =>
            {
                // Only Add and Remove re-announce TasksCount; other actions, such as Move or
                // Replace, leave the count unchanged.
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                        OnPropertyChanged(nameof(TasksCount));
                        break;
                }
            };

            // One handler serves both lists because a change to either one changes the sum.
            InfoTasks.CollectionChanged += onTasksChange;
            ProgressTasks.CollectionChanged += onTasksChange;
        }
    }
}
