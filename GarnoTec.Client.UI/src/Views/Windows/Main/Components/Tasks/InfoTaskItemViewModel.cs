/*
 * Shows one info notice for a set time and then fades it out. Start runs a background timer that
 * sets Opacity to full and waits for the show time unless cancelled. It then clears Opacity and
 * calls the completion callback. End, or a click with no ClickAction, cuts the wait short.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.ClientCore.Util;

namespace GarnoTec.Client.UI.Views.Windows.Main.Components.Tasks
{
    public sealed partial class InfoTaskItemViewModel : ViewModelBase
    {
        private readonly int _showDelayMs;

        [ObservableProperty]
        private LocalizedText _title;

        [ObservableProperty]
        private LocalizedText _message;

        [ObservableProperty]
        private InfoTaskPriority _priority;

        public string PriorityTag => Priority.ToString();

        [ObservableProperty]
        private Action _clickAction;

        [ObservableProperty]
        private float _opacity;

        private readonly CancellationTokenManager _tokenManager = new();

        public InfoTaskItemViewModel(InfoTask infoTask)
        {
            _title = infoTask.Title;
            _message = infoTask.Message;
            _priority = infoTask.Priority;
            _showDelayMs = infoTask.ShowMs;
            _clickAction = infoTask.OnClick;
        }

        public void Start(Action onCompleted)
        {
            // This runs on the thread pool, so Opacity changes and onCompleted happen off the UI
            // thread.
            Task.Run(async () =>
            {
                Opacity = 1.0f;
                try { await Task.Delay(_showDelayMs, _tokenManager.Init()); }
                finally { Opacity = 0.0f; End(); onCompleted(); }
            });
        }

        /// <summary>
        /// With no ClickAction set, a click dismisses the notice.
        /// </summary>
        public void Click()
        {
            (ClickAction ?? End)();
        }

        /// <summary>
        /// Cancelling the token ends the pending delay early, which sends Start into its finally
        /// block.
        /// </summary>
        public void End()
        {
            _tokenManager.CancelAndDispose();
        }
    }
}
