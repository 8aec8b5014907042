/*
 * Shares rendered files to the online service. PrepareOutputAsync runs first: it waits for an
 * internet connection, makes sure the user is signed in, sets the token, and lets the user pick a
 * project when the feature switch endpoint succeeds, storing the choice in _selectedProject.
 * OutputAsync then uploads the files in order, stops on the first cancel or failure, saves the
 * project used and opens the first scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CamtasiaOnline.Api;
using CamtasiaOnline.Dialogs;
using CommonManagedRes;
using PluginCommon.DataTypes;
using PluginCommon.UI;
using PluginCommon.Utils;
using ObsaDex.ExtensibilityFramework;
using ObsaDex.ExtensibilityFramework.Plugins;
using ObsaDex.ExtensibilityFramework.Plugins.Output;

namespace CamtasiaOnline
{
	internal sealed class CamtasiaOnlineOutput : ObsaDexOutput
	{
		private const string _preferencesXmlFileName = "CamtasiaOnlinePreferences.xml";

		private readonly ISignInContext<OAuthAuthenticationInfo> _signInContext;
		private readonly CamtasiaOnlineApi _api;
		private readonly PreferencesManager<Preferences> _preferencesManager;
		private readonly WebRequestRetryer _webRequestRetryer;

		/// <summary>
		/// Set by PrepareOutputAsync and read by OutputAsync, so preparation must run first.
		/// </summary>
		private Project _selectedProject;

		public CamtasiaOnlineOutput(ObsaDexPlugin plugin, IAppContextProvider appContextProvider, string moduleId) : base(plugin, appContextProvider, moduleId)
		{
			_signInContext = appContextProvider.GetContext<ISignInContext<OAuthAuthenticationInfo>>();
			_preferencesManager = new PreferencesManager<Preferences>(
				Path.Combine(PluginContext.GetPreferencesDirectory(PluginId), _preferencesXmlFileName));

			_webRequestRetryer = new WebRequestRetryer(PluginContext, string.Format(PluginResources.ErrorConnectingToServerTitle, "Camtasia Online"));
			_api = new CamtasiaOnlineApi(PluginContext, _webRequestRetryer);
		}

		public override bool CanCancel => true;
		public override bool CanReportProgress => true;
		public override bool CanOutputMultiple => true;

		protected override async Task<bool> PrepareOutputAsync(string suggestedFileName, IEnumerable<FileMetadata> files, bool promptlessOutput)
		{
			// Loops until a connection is found; OK repeats the check, and any other answer
			// abandons the share.
			while (!NativeMethods.IsConnectedToInternet())
			{
				if (MessageBox.Show(PluginResources.ErrorNoInternet, string.Format(PluginResources.CamtasiaOnline_ErrorCommunicatingHeader, "Camtasia online"), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
				{
					return false;
				}
			}

			// The sign-in prompt appears only when the user is not signed in; declining it ends
			// preparation with false.
			if (!_signInContext.IsSignedIn() && !PromptUserToSignIn())
			{
				return false;
			}
			_api.SetAccessToken(_signInContext.GetAuthenticationInfo().AccessToken);

			// When the switch endpoint fails, no picker is shown and the files go to a new
			// project.
			if (!await _api.GetFeatureSwitchEndpointResponseAsync())
			{
				_selectedProject = Project.DefaultProject;
				return true;
			}
			// ConfigureAwait(true) keeps the continuation on the UI thread, which the WPF picker
			// dialog below needs.
			List<Project> projectList = await _api.GetProjectsAsync().ConfigureAwait(true);
			ProjectPickerViewModel projectPickerViewModel = new ProjectPickerViewModel(PluginContext, projectList, _preferencesManager);
			PluginDialogResult pluginDialogResult = PluginDialog.ShowPluginDialog(new ProjectPicker(projectPickerViewModel), PluginContext.GetParentWindowHwnd());
			_selectedProject = projectPickerViewModel.SelectedProject;
			return (pluginDialogResult == PluginDialogResult.OK);
		}

		/// <summary>
		/// Shows the modal sign-in window, owned by the host window, and returns true only when it
		/// reports success. On success the host window is brought back to the front.
		/// </summary>
		private bool PromptUserToSignIn()
		{
			Window signInDialog = new TscSignInDialog(
				_signInContext,
				string.Format(PluginResources.CamtasiaOnline_ShareWindowTitle, "Camtasia Online"),
				PluginResources.SignInRequired,
				string.Format(PluginResources.CamtasiaOnline_NotSignedInMessage, "Camtasia online"),
				PluginResources.ButtonTextSignInNoAccel,
				PluginResources.CancelButtonTextNoAccel,
				new Uri("pack://application:,,,/CamtasiaOnline;component/Resources/CamtasiaOnline.png"));
			new System.Windows.Interop.WindowInteropHelper(signInDialog).Owner = PluginContext.GetParentWindowHwnd();
			bool? isSignedIn = signInDialog.ShowDialog();
			if (isSignedIn.GetValueOrDefault())
			{
				NativeMethods.SetForegroundWindow(PluginContext.GetParentWindowHwnd());
			}
			return isSignedIn.GetValueOrDefault();
		}

		private static double BytesToGB(long bytes)
		{
			// For example, 1,610,612,736 bytes gives 1.5, which the "0.##" format below shows as
			// "1.5".
			return bytes / 1073741824.0; // 1024*1024*1024
		}

		/// <summary>
		/// Uploads the files one by one, passing fileIndex for progress. The first file sent to a
		/// new project creates it, and its returned id becomes projectId so later files land in
		/// that same project. Any failure returns at once, so preferences are written and the
		/// browser opened only after every file succeeds.
		/// </summary>
		protected override async Task<OutputResultInfo> OutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken)
		{
			int fileIndex = 0;
			List<string> listOfUrls = new List<string>();
			string firstUrl = string.Empty;
			string projectId = _selectedProject.Id;

			foreach (FileMetadata file in files)
			{
				try
				{
					if (cancelToken.IsCancellationRequested)
					{
						return CancelledResult;
					}

					(bool uploadSuccessful, long? fileSizeLimitExceeded, string lastUsedProjectId, string sceneUrl) = await _api.UploadAsync(file, projectId, fileIndex, listener, cancelToken).ConfigureAwait(false);

					// Checked again because UploadAsync returns a plain failure on cancellation,
					// which must not be reported as an upload error.
					if (cancelToken.IsCancellationRequested)
					{
						return CancelledResult;
					}

					// A size limit value means HTTP 413: -1 gives the generic message, and any
					// other value shows the limit in GB.
					if (!uploadSuccessful && fileSizeLimitExceeded.HasValue)
					{
						string bodyText = fileSizeLimitExceeded != -1 ? string.Format(PluginResources.CamtasiaOnline_VideoTooLargeGB, BytesToGB(fileSizeLimitExceeded.Value).ToString("0.##"), "Camtasia online") : string.Format(PluginResources.CamtasiaOnline_VideoTooLargeGeneric, "Camtasia online");

						if (PluginMessageBoxWrapper.ShowModal(PluginContext.GetParentWindowHwnd(),
							PluginContext.GetProductDisplayName(),
							PluginResources.CamtasiaOnline_VideoTooLargeHeader,
							bodyText,
							MessageBoxImageType.Warning,
							PluginResources.ButtonTextOk,
							PluginResources.CamtasiaOnline_ButtonTextLearnMore) == PluginDialogResult.Cancel)
						{
							System.Diagnostics.Process.Start(RedirectBuilder.GetRedirectUrl(Server.FromString(PluginContext.GetServerEnvironment()), "HELP_VIDEOEDITING", PluginContext.GetProductName(), UtilityMethods.GetProductVersion()));
						}

						return FailedResult(String.Empty); //No additional messaging needed
					}
					else if (!uploadSuccessful)
					{
						return FailedResult(PluginResources.CamtasiaOnline_UploadFailed);
					}

					if (fileIndex == 0)
					{
						firstUrl = sceneUrl;
						// update projectId only on first chunk if this is a new project share since it takes the API a second to 
						// transform and get us a projectId back, and we don't want the rest of the chunks to go to a new project.
						if (_selectedProject.Id == Project.DefaultProject.Id)
						{
							projectId = lastUsedProjectId;
						}
					}
					listOfUrls.Add(sceneUrl);
				}
				catch (TaskCanceledException)
				{
					// A cancellation thrown by the HTTP calls or the stream read is reported as
					// cancelled, not failed.
					return CancelledResult;
				}
				fileIndex++;
			}

			// For a new project this stores the id the server created, so the picker preselects it
			// next time.
			_preferencesManager.Preferences.LastUsedProjectId = projectId;
			_preferencesManager.Write();

			System.Diagnostics.Process.Start(firstUrl);

			return new OutputResultInfo
			{
				Result = OutputResult.Success,
				ClipboardData = firstUrl,
				OutputLocations = listOfUrls,
				OpenOutputDestinationAction = () =>
					{
						System.Diagnostics.Process.Start(firstUrl);
					}
			};
		}
	}
}
