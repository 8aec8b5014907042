/*
 * Talks to the online service through one shared HttpClient. It lists the projects the user may
 * write to, checks a feature switch, and uploads a file in 3 MiB multipart chunks. Every request
 * goes through WebRequestRetryer, which gets a factory so that each attempt makes a fresh call.
 * SetAccessToken must run first, because the Authorization header is set once on the client's
 * default headers. Project.DefaultProject, with Id "0", stands for sharing to a new project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PluginCommon;
using PluginCommon.Utils;
using Routines.Utils;
using ObsaDex.ExtensibilityFramework.Plugins;
using ObsaDex.ExtensibilityFramework.Plugins.Output;

namespace CamtasiaOnline.Api
{
	internal sealed class CamtasiaOnlineApi : IDisposable
	{
		/// <summary>
		/// Only projects whose authorizationLevel matches one of these two values, ignoring case,
		/// are offered for upload.
		/// </summary>
		private const string _writeAuthLevel = "write";
		private const string _adminAuthLevel = "admin";

		/// <summary>
		/// The X-Requested-By and Authorization default headers set on this client go out with
		/// every request.
		/// </summary>
		private readonly HttpClient _client = new HttpClient();
		private readonly Endpoints _endpoints;
		private readonly WebRequestRetryer _webRequestRetryer;

		public CamtasiaOnlineApi(IPluginContext pluginContext, WebRequestRetryer webRequestRetryer)
		{	
			_endpoints = new Endpoints(pluginContext);
			_client.DefaultRequestHeaders.Add("X-Requested-By", pluginContext.GetProductName());
			_webRequestRetryer = webRequestRetryer;	
		}

		/// <summary>
		/// Disposes the <see cref="HttpClient"/>.
		/// </summary>
		public void Dispose()
		{
			_client.Dispose();
		}

		/// <summary>
		/// Copies the decrypted token into the Bearer Authorization header, then clears the
		/// decrypted char buffer so it does not linger; the header keeps its own string.
		/// </summary>
		public void SetAccessToken(SecureCredential accessToken)
		{
			char[] decryptedToken = accessToken.GetDecryptedCredential();
			_client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", new string(decryptedToken));
			SecureCredential.ClearDecryptedCredential(decryptedToken);
		}

		/// <summary>
		/// Returns Project.DefaultProject first, then owned projects, then collaborative projects
		/// with write or admin access. A failed or null response ends the list early instead of
		/// throwing, so the result always holds at least the default entry.
		/// </summary>
		public async Task<List<Project>> GetProjectsAsync()
		{
			List<Project> projectList = new List<Project>();
			projectList.Add(Project.DefaultProject);

			var response = await _webRequestRetryer.DoRequestAsync(() => _client.GetAsync(_endpoints.GetOwnedProjectsEndpoint), CancellationToken.None).ConfigureAwait(false);
			if (response?.IsSuccessStatusCode != true)
			{
				// If owned projects failed, collab probably will too so don't even try. Just let them share to a new project.
				return projectList;
			}
			string ownedProjectsResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			ProjectList ownedProjects = JsonConvert.DeserializeObject<ProjectList>(ownedProjectsResponse);

			projectList.AddRange(ownedProjects.Projects.Where(x => x.AuthorizationLevel.Equals(_writeAuthLevel, StringComparison.OrdinalIgnoreCase) || x.AuthorizationLevel.Equals(_adminAuthLevel, StringComparison.OrdinalIgnoreCase)));

			response = await _webRequestRetryer.DoRequestAsync(() => _client.GetAsync(_endpoints.GetCollabProjectsEndpoint), CancellationToken.None).ConfigureAwait(false);
			if (response?.IsSuccessStatusCode != true)
			{
				// They could still get their own projects so no sense in throwing in an exception here. 
				return projectList; 
			}
			string collabProjectsResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			ProjectList collabProjects = JsonConvert.DeserializeObject<ProjectList>(collabProjectsResponse);

			projectList.AddRange(collabProjects.Projects.Where(x => x.AuthorizationLevel.Equals(_writeAuthLevel, StringComparison.OrdinalIgnoreCase) || x.AuthorizationLevel.Equals(_adminAuthLevel, StringComparison.OrdinalIgnoreCase)));

			return projectList;
		}

		public async Task<bool> GetFeatureSwitchEndpointResponseAsync()
		{
			// Only a success status gives true. A failure or null response gives false, and the
			// caller then skips the picker.
			var featureSwitchResponse = await _webRequestRetryer.DoRequestAsync(() => _client.GetAsync(_endpoints.FeatureSwitchEndpoint), CancellationToken.None);
			return (featureSwitchResponse?.IsSuccessStatusCode == true);
		}

		/// <summary>
		/// Returns (succeeded, size limit, project id, scene URL). The size limit is set only on
		/// HTTP 413: the parsed header value, or -1 when the header is missing or unparsable. On
		/// success the project id is the one given, or the id the server created when the default
		/// project was chosen.
		/// </summary>
		public async Task<(bool, long?, string, string)> UploadAsync(FileMetadata file, string projectId, int fileIndex, IOutputListener listener, CancellationToken cancelToken)
		{
			string firstSceneId = string.Empty;
			string endpoint;
			int numBytesSent = 0;

			using (FileStream fileStream = new FileStream(file.FilePath, FileMode.Open, FileAccess.Read))
			{
				// For example, a 7,000,000-byte file gives 7000000 / 3145728 = 2.23, rounded up to
				// 3 chunks: two full 3 MiB reads and a last read of 708,544 bytes.
				int numChunksTotal = (int)Math.Ceiling(fileStream.Length / 3145728.0);
				endpoint = projectId == Project.DefaultProject.Id ? _endpoints.UploadToNewProjectEndpoint : _endpoints.GetExistingProjectEndpoint(projectId);

				for (int chunkIndex = 0; chunkIndex < numChunksTotal; ++chunkIndex)
				{
					byte[] byteArray = new byte[3145728];
					int bytesRead = await fileStream.ReadAsync(byteArray, 0, 3145728, cancelToken).ConfigureAwait(false);
					// These exact string literals need to be here for the API's check.

					// Each retry attempt builds new content, because the client disposes the content it has sent.
					var response = await _webRequestRetryer.DoRequestAsync(() =>
					{
						MultipartFormDataContent content = new MultipartFormDataContent();
						content.Add(new StringContent(3145728.ToString()), "_chunkSize");
						content.Add(new StringContent(bytesRead.ToString()), "_currentChunkSize");
						content.Add(new StringContent(chunkIndex.ToString()), "_chunkNumber");
						content.Add(new StringContent(fileStream.Length.ToString()), "_totalSize");
						content.Add(new ByteArrayContent(byteArray), "file", "file" + file.Format.GetExtensions().First());
						return _client.PostAsync(endpoint, content, cancelToken);
					}, cancelToken).ConfigureAwait(false);
					using (response)
					{
						// 413 is checked before the general success check so the caller can tell a
						// size limit apart from other failures.
						if (response?.StatusCode == HttpStatusCode.RequestEntityTooLarge)
						{
							long maxAllowedPayloadSize = -1L;
							if (response.Headers.Contains("Max-Allowed-Payload-Size"))
							{
								try
								{
									maxAllowedPayloadSize = long.Parse(response.Headers.GetValues("Max-Allowed-Payload-Size").First());
								}
								catch // We received a header containing something that wasnt a number
								{
								}
							}
							return (false, maxAllowedPayloadSize, string.Empty, string.Empty); // File was too big, we can't upload it.
						}
						if (cancelToken.IsCancellationRequested || response?.IsSuccessStatusCode != true)
						{
							return (false, null, string.Empty, string.Empty);
						}
						numBytesSent += bytesRead;
						// Progress is a whole percent of bytes sent so far; the 7,000,000-byte
						// example reports 44, 89 and 100.
						listener.ReportOutputProgress((int)((numBytesSent / (double)fileStream.Length) * 100), fileIndex);

						// Only the last chunk's response is parsed, for the scene id and, for a
						// new project, the project id the server assigned.
						if (chunkIndex == numChunksTotal - 1)
						{
							string sceneResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
							firstSceneId = JsonConvert.DeserializeObject<UploadResponse>(sceneResponse).Scene.Id;
							if (projectId == Project.DefaultProject.Id)
							{
								projectId = JsonConvert.DeserializeObject<UploadResponse>(sceneResponse).Scene.ProjectId;
							}
						}
					}
				}

				string sceneUrl = _endpoints.GetProjectUrl(projectId, firstSceneId);

				return (true, null, projectId, sceneUrl); // Success!
			}
		}
	}
}
