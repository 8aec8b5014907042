/*
 * Plugin entry point that gives the host the plugin's identity, its icon and a single output
 * module.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using ObsaDex.ExtensibilityFramework;
using ObsaDex.ExtensibilityFramework.Plugins;

namespace CamtasiaOnline
{
	public sealed class CamtasiaOnlinePlugin : ObsaDexPlugin
	{
		public override string Id => "{92B34D00-CA3F-4FA1-8394-9EA1CEC1D13B}";
		public override string Name => "Camtasia Online";

		public override Icon PluginIcon
		{
			get
			{
				// Reads the icon from an embedded manifest resource each time the property is
				// read.
				using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CamtasiaOnline.CamtasiaOnline.ico"))
				{
					return new Icon(stream);
				}
			}
		}

		protected override IEnumerable<IFeatureModule> CreateModules(string moduleId)
		{
			yield return new CamtasiaOnlineOutput(this, ContextProvider, moduleId);
		}
	}
}
