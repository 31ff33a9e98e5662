/*
 * Shows message boxes and a file picker for the rest of the program. Each one runs on the UI
 * thread through the dispatcher, so callers on any thread can await it, and dialogs are centred on
 * their owner. Progress tasks are handed to the progress view model for display.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using static GarnoTec.Client.UI.Views.App;

namespace GarnoTec.Client.UI.Services;

public sealed class UserCommunicationService : IUserCommunicationService
{
	private readonly ProgressTasksComponentViewModel _progressTasksComponentViewModel;
	public UserCommunicationService(ProgressTasksComponentViewModel progressTasksComponentViewModel)
	{
		_progressTasksComponentViewModel = progressTasksComponentViewModel;
	}

	public async Task ShowText(string title = "", string text = "")
	{
		await Dispatcher.UIThread.InvokeAsync(async () =>
		{
			var box = MessageBoxManager.GetMessageBoxStandard(title, text, ButtonEnum.Ok, Icon.None, WindowStartupLocation.CenterOwner);
			// Shown as a popup inside the main window rather than as a separate window.
			await box.ShowAsPopupAsync(MainWindow);
		});
	}
	
	public async Task ShowTextWindow(string title = "", string text = "")
	{
		await Dispatcher.UIThread.InvokeAsync(async () =>
		{
			var box = MessageBoxManager.GetMessageBoxStandard(title, text, ButtonEnum.Ok, Icon.None, WindowStartupLocation.CenterOwner);
			// Opens a window of its own that is not tied to the main window.
			await box.ShowAsync();
		});
	}

	public async Task<bool> ShowYesNoText(string title, string text)
	{
		return await Dispatcher.UIThread.InvokeAsync<bool>(async () =>
		{
			var box = MessageBoxManager.GetMessageBoxStandard(title, text, ButtonEnum.YesNo, Icon.None, WindowStartupLocation.CenterOwner);
			var result = await box.ShowWindowDialogAsync(MainWindow);
			// Any result other than Yes, including closing the box, gives false.
			return result == ButtonResult.Yes;
		});
	}

	public async Task<string?> ShowSoulstormDirPicker(string title)
	{
		return await Dispatcher.UIThread.InvokeAsync<string?>(async () =>
		{
			var options = new FilePickerOpenOptions
			{
				Title = title,
				AllowMultiple = false,
				FileTypeFilter = new[]
				{
					new FilePickerFileType("Exe file")
					{
						// Only files named soulstorm.exe are offered, and the directory of the
						// chosen file is returned.
						Patterns = new[] { "soulstorm.exe" },
						MimeTypes = new[] { "application/vnd.microsoft.portable-executable" }
					}
				}
			};

			var result = await MainWindow.StorageProvider.OpenFilePickerAsync(options);
			// Null when the picker is closed without a choice.
			if (result.Count == 0)
				return null;
			return Path.GetDirectoryName(result[0].Path.LocalPath);
		});
	}
	
	public void AttachProgressTask(ProgressTask progressTask)
	{
		_progressTasksComponentViewModel.AttachProgressTask(progressTask);
	}
}
