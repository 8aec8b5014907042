/*
 * WPF dialog content for picking a project; the view model is set as DataContext before the XAML
 * loads.
 */
using System.Windows;
using System.Windows.Controls;
using PluginCommon.UI;

namespace CamtasiaOnline.Dialogs
{
	internal sealed partial class ProjectPicker : PluginDialogContent
	{
		public ProjectPicker(ProjectPickerViewModel model)
		{
			DataContext = model;
			InitializeComponent();
		}
	}
}
