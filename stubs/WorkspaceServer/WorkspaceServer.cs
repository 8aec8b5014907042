// Stand-in for the online workspace server: a small HTTP server on 127.0.0.1 that keeps its
// projects and scenes in memory and answers the REST calls that the share plug-in makes.
// Run it as a program with a port and an access token as arguments, or start it in a test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace OnlineWorkspace
{
	public sealed class StoredProject
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string AuthorizationLevel { get; set; }
		public bool Owned { get; set; }
		/// <summary>
		/// Scene id and the bytes uploaded for it.
		/// </summary>
		public Dictionary<string, byte[]> Scenes { get; } = new Dictionary<string, byte[]>();
	}

	public sealed class WorkspaceServer : IDisposable
	{
		private const string _api = "/api/v1/";
		private readonly HttpListener _listener = new HttpListener();
		private readonly string _accessToken;
		private readonly Dictionary<string, MemoryStream> _recordings = new Dictionary<string, MemoryStream>();
		private int _nextId = 1;

		/// <summary>
		/// Port 0 takes a free port.
		/// </summary>
		public WorkspaceServer(int port, string accessToken)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			_accessToken = accessToken;
			BaseUrl = "http://127.0.0.1:" + port;
			_listener.Prefixes.Add(BaseUrl + "/");
			_listener.Start();
			Task.Run(ServeAsync);
		}

		public string BaseUrl { get; }
		public List<StoredProject> Projects { get; } = new List<StoredProject>();
		public bool SimpleProjectSharing { get; set; } = true;
		public long MaxPayloadSize { get; set; } = long.MaxValue;
		/// <summary>
		/// Whether a 413 answer carries Max-Allowed-Payload-Size.
		/// </summary>
		public bool SendsMaxPayloadSize { get; set; } = true;

		public StoredProject AddProject(string name, string authorizationLevel, bool owned)
		{
			StoredProject project = new StoredProject { Id = "p" + _nextId++, Name = name, AuthorizationLevel = authorizationLevel, Owned = owned };
			Projects.Add(project);
			return project;
		}

		public void Dispose()
		{
			_listener.Close();
		}

		private async Task ServeAsync()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync().ConfigureAwait(false);
				}
				catch (Exception) when (!_listener.IsListening)
				{
					return;
				}
				// One request at a time, so the state needs no lock.
				(int status, object body) = (400, null);
				try
				{
					(status, body) = await AnswerAsync(context.Request, context.Response.Headers).ConfigureAwait(false);
				}
				catch (Exception) // A malformed request.
				{
				}
				context.Request.InputStream.CopyTo(Stream.Null); // The rest of a refused body.
				context.Response.StatusCode = status;
				byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body ?? new object()));
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(json, 0, json.Length);
				context.Response.Close();
			}
		}

		private async Task<(int, object)> AnswerAsync(HttpListenerRequest request, WebHeaderCollection responseHeaders)
		{
			if (request.Headers["Authorization"] != "Bearer " + _accessToken)
			{
				return (401, null);
			}
			string path = request.Url.AbsolutePath.TrimEnd('/');
			if (request.HttpMethod == "GET" && (path == _api + "library/projects" || path == _api + "library/projects/membership"))
			{
				bool owned = path.EndsWith("/projects");
				return (200, new { projects = Projects.Where(p => p.Owned == owned).Select(p => new { id = p.Id, name = p.Name, authorizationLevel = p.AuthorizationLevel }) });
			}
			if (request.HttpMethod == "GET" && path == _api + "user/configuration/feature/DisableSimpleProjectSharing")
			{
				return (SimpleProjectSharing ? 200 : 404, null);
			}
			const string recordings = _api + "library/recordings";
			if (request.HttpMethod != "POST" || !(path == recordings || path.StartsWith(recordings + "/projects/")))
			{
				return (404, null);
			}

			StoredProject project = Projects.FirstOrDefault(p => recordings + "/projects/" + p.Id == path);
			if (path != recordings && project == null)
			{
				return (404, null);
			}
			if (project?.AuthorizationLevel == "read")
			{
				return (403, null);
			}
			StreamContent content = new StreamContent(request.InputStream);
			content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
			Dictionary<string, HttpContent> fields = (await content.ReadAsMultipartAsync().ConfigureAwait(false)).Contents.ToDictionary(c => c.Headers.ContentDisposition.Name.Trim('"'));
			async Task<long> NumberAsync(string name) => long.Parse(await fields[name].ReadAsStringAsync().ConfigureAwait(false));
			long totalSize = await NumberAsync("_totalSize").ConfigureAwait(false);
			if (totalSize > MaxPayloadSize)
			{
				if (SendsMaxPayloadSize)
				{
					responseHeaders.Add("Max-Allowed-Payload-Size", MaxPayloadSize.ToString());
				}
				return (413, null);
			}

			long chunkNumber = await NumberAsync("_chunkNumber").ConfigureAwait(false);
			long chunkSize = await NumberAsync("_chunkSize").ConfigureAwait(false);
			if (chunkNumber == 0)
			{
				_recordings[path] = new MemoryStream();
			}
			else if (!_recordings.TryGetValue(path, out MemoryStream started) || started.Length != chunkNumber * chunkSize)
			{
				return (400, null); // Out of order.
			}
			MemoryStream recording = _recordings[path];
			byte[] bytes = await fields["file"].ReadAsByteArrayAsync().ConfigureAwait(false);
			recording.Write(bytes, 0, (int)await NumberAsync("_currentChunkSize").ConfigureAwait(false));
			if (recording.Length < totalSize)
			{
				return (200, null);
			}

			_recordings.Remove(path);
			project = project ?? AddProject("New project", "admin", true);
			string sceneId = "s" + _nextId++;
			project.Scenes.Add(sceneId, recording.ToArray());
			return (200, new { scene = new { id = sceneId, projectId = project.Id } });
		}

		private static void Main(string[] args)
		{
			using (WorkspaceServer server = new WorkspaceServer(int.Parse(args[0]), args[1]))
			{
				Console.WriteLine("Listening on " + server.BaseUrl);
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
