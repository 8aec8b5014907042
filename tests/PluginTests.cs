using System;
using System.IO;
using System.Linq;
using CamtasiaOnline;
using PluginCommon.Utils;
using Xunit;

public class PluginTests
{
	[Fact]
	public void HostLoadsPluginWithIconAndOneOutputModule()
	{
		CamtasiaOnlinePlugin plugin = new CamtasiaOnlinePlugin();

		var modules = plugin.Load(new ExampleHost("dev", Path.GetTempPath(), "token"), "share");

		Assert.Equal("{92B34D00-CA3F-4FA1-8394-9EA1CEC1D13B}", plugin.Id);
		Assert.Equal("Camtasia Online", plugin.Name);
		Assert.Equal(16, plugin.PluginIcon.Width);
		Assert.IsType<CamtasiaOnlineOutput>(Assert.Single(modules));
	}

	[Fact]
	public void EachAssemblyCarriesItsVersionConstants()
	{
		Assert.Equal(ObsaDex.ExtensibilityFramework.VersionConstants.CurrVersion, typeof(ObsaDex.ExtensibilityFramework.VersionConstants).Assembly.GetName().Version.ToString());
		Assert.Equal(Selection.VersionConstants.CurrentVersion, typeof(Selection.VersionConstants).Assembly.GetName().Version.ToString());
		Assert.Equal(TorroTro.Properties.VersionConstants.CurrentVersion, typeof(TorroTro.Properties.VersionConstants).Assembly.GetName().Version.ToString());
		Assert.Equal(ObsaDex.DependencyInjection.Properties.VersionConstants.CurrentVersion, typeof(ObsaDex.DependencyInjection.Properties.VersionConstants).Assembly.GetName().Version.ToString());
		Assert.Equal(SnagitVersionConstants.CurrVersion, typeof(ExampleHost).Assembly.GetName().Version.ToString());
		Assert.Equal(new Version(int.Parse(SnagitVersionConstants.CurrMajor), int.Parse(SnagitVersionConstants.CurrMinor), int.Parse(SnagitVersionConstants.CurrMaint), int.Parse(SnagitVersionConstants.CurrBuildNum)), SnagitVersionConstants.CurrVersionAsVersion);
	}

	[Fact]
	public void PreferencesRoundTripThroughXml()
	{
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "CamtasiaOnlinePreferences.xml");
		PreferencesManager<Preferences> written = new PreferencesManager<Preferences>(path);
		Assert.Null(written.Preferences.LastUsedProjectId);

		written.Preferences.LastUsedProjectId = "p7";
		written.Write();

		Assert.Equal("p7", new PreferencesManager<Preferences>(path).Preferences.LastUsedProjectId);
	}
}
