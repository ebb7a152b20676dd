/*
 * Downloads an installer into a folder under the settings data path, shows progress, and then runs
 * the installer. The constructor works out the target path. The click handler starts an
 * asynchronous WebClient download. The progress and completion events then update the bar, or on
 * failure let the user retry.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Input;
using OBVENO.View;

namespace ChartWindows
{
    public sealed partial class UpdateDownloadWindow : StyledWindow
    {
		/// <summary>
		/// Stays empty if the constructor's path setup throws, because that catch discards the
		/// error.
		/// </summary>
		private string _installerPath = string.Empty;

		public UpdateDownloadWindow()
		{
			InitializeComponent();
			try
			{
				string folder = global::System.IO.Path.Combine(SettingsStorage.GetDataPath(), ResourceStrings.LookupString(-1879493496));
				if (!System.IO.Directory.Exists(folder))
				{
					System.IO.Directory.CreateDirectory(folder);
				}
				_installerPath = global::System.IO.Path.Combine(folder, ResourceStrings.LookupString(-1879493512));
			}
			catch
			{
			}
		}

		private void OnDownloadClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// Disabled so that a second download cannot start; it is enabled again only when a
				// download is cancelled or fails.
				DownloadButton.IsEnabled = false;
				WebClient webClient = new WebClient();
				webClient.Credentials = CredentialCache.DefaultCredentials;
				webClient.Headers.Add(ResourceStrings.LookupString(-1879493527), ResourceStrings.LookupString(-1879493544));
				webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(OnDownloadCompleted);
				webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnDownloadProgressChanged);
				webClient.DownloadFileAsync(new Uri(IconResources.DefaultText), _installerPath);
			}
			catch (System.Exception ex)
			{
				OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message, new object[0]);
			}
		}

		private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
		{
			try
			{
				// Cancellation has no Error, so only real errors are logged. Both cases re-enable
				// the button so the user can retry.
				if (e.Cancelled || e.Error != null)
				{
					if (e.Error != null)
					{
						OBVENO.Common.Logging.LoggerHelper.LogDebug(this, e.Error.Message, new object[0]);
					}
					DownloadButton.IsEnabled = true;
					return;
				}
				// The installer is started before the application shuts down, so it runs after
				// this process exits.
				global::System.Diagnostics.Process.Start(_installerPath);
				Application.Current.Shutdown();
				Close();
			}
			catch
			{
			}
		}

		private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// ProgressPercentage runs from 0 to 100, the bar's expected range.
			DownloadProgressBar.Value = e.ProgressPercentage;
		}

		private void OnHelpLinkMouseUp(object sender, MouseButtonEventArgs e)
		{
			global::System.Diagnostics.Process.Start(ResourceStrings.LookupString(-1879458965));
		}
	}
}
