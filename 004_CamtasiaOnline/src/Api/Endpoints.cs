/*
 * Builds every API and browser address from one base address, chosen once from the host's server
 * environment.
 */
using ObsaDex.ExtensibilityFramework.Plugins;

namespace CamtasiaOnline.Api
{
	internal sealed class Endpoints
	{
		private readonly string _baseEndpoint;

		public Endpoints(IPluginContext pluginContext)
		{
			// "live" and "stage" map to fixed hosts. Any other value uses the
			// ONLINE_WORKSPACE_DEV_URL environment variable when it is set, and a dev host
			// otherwise.
			_baseEndpoint = pluginContext.GetServerEnvironment() switch
			{
				"live" => "https://app.example",
				"stage" => "https://app-stage.example",
				_ => System.Environment.GetEnvironmentVariable("ONLINE_WORKSPACE_DEV_URL") ?? "https://app-dev.example",
			};
		}

		public string GetExistingProjectEndpoint(string projectId) { return _baseEndpoint + "/api/v1/library/recordings/projects/" + projectId; }
		/// <summary>
		/// A browser link to a scene, opened after the upload, not an API call.
		/// </summary>
		public string GetProjectUrl(string projectId, string sceneId) { return  _baseEndpoint + "/app/projects/" + projectId + "/" + sceneId; }

		public string GetOwnedProjectsEndpoint { get { return _baseEndpoint + "/api/v1/library/projects"; } }
		public string GetCollabProjectsEndpoint { get { return _baseEndpoint + "/api/v1/library/projects/membership"; } }
		public string UploadToNewProjectEndpoint { get { return _baseEndpoint + "/api/v1/library/recordings"; } }

		public string FeatureSwitchEndpoint { get { return _baseEndpoint + "/api/v1/user/configuration/feature/DisableSimpleProjectSharing"; } }

	}
}
