/*
 * View model for the project picker dialog. It holds the project list, preselects a project, and
 * closes the dialog through its Send and Cancel buttons; the caller reads SelectedProject once the
 * modal dialog has closed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CamtasiaOnline.Api;
using CommonManagedRes;
using PluginCommon.UI;
using PluginCommon.Utils;
using ObsaDex.ExtensibilityFramework.Plugins;
using WPFCommonViewModel.Command;

namespace CamtasiaOnline.Dialogs
{
	internal sealed class ProjectPickerViewModel : PluginDialogViewModel
	{
		public sealed override Thickness ContentMargin { get; } = new Thickness(16);

		public ProjectPickerViewModel(IPluginContext pluginContext, List<Project> projectList, PreferencesManager<Preferences> preferencesManager)
		{
			WindowTitle = string.Format(PluginResources.CamtasiaOnline_ShareWindowTitle, "Camtasia Online");
			Buttons.Add(new PluginButtonViewModel(PluginResources.ButtonTextSend, true, new RelayCommand(OnSend)));
			Buttons.Add(new PluginButtonViewModel(PluginResources.ButtonTextCancel, false, new RelayCommand(OnCancel)));

			Projects = projectList;
			// Preselects the last-used project when its id is still in the list, otherwise the
			// first entry, which from GetProjectsAsync is the new-project default. An empty list
			// gives null.
			SelectedProject = !string.IsNullOrEmpty(preferencesManager.Preferences.LastUsedProjectId) 
				? projectList.FirstOrDefault(p => p.Id == preferencesManager.Preferences.LastUsedProjectId) ?? projectList.FirstOrDefault() 
				: projectList.FirstOrDefault();
		}

		private void OnSend()
		{
			RequestCloseDialog(PluginDialogResult.OK);
		}

		private void OnCancel()
		{
			RequestCloseDialog(PluginDialogResult.Cancel);
		}
		public List<Project> Projects
		{
			get;
		}

		public Project SelectedProject
		{
			get => _selectedProject; 
			set => SetProperty(ref _selectedProject, value);
		}

		private Project _selectedProject;
	}
}
