/*
 * List helpers, plus an extension that registers a progress task with the progress view model and
 * returns it for chaining.
 */
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore.Models;

namespace GarnoTec.Client.UI;
using System;
using System.Collections.Generic;

public static class UiExtensions
{
    public static ProgressTask AttachToProgressViewModel(this ProgressTask task, ProgressTasksComponentViewModel progressViewModel)
    {
        progressViewModel.AttachProgressTask(task);
        return task;
    }
 
    /// <summary>
    /// Yields -1 when nothing matches, including on an empty list.
    /// </summary>
    public static int FirstIndex<T>(this IList<T> list, Predicate<T> predicate)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (predicate(list[i])) return i;
        }

        return -1;
    }
    
    /// <summary>
    /// Negative indexes count from the end: on five items, -1 removes index 4 and -2 removes index
    /// 3.
    /// </summary>
    public static T Pop<T>(this IList<T> list, int index = -1)
    {
        int actualIndex = index < 0 ? list.Count + index : index;
        T result = list[actualIndex];
        list.RemoveAt(actualIndex);
        return result;
    }
}
