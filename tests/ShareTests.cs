/*
 * Exercises the plug-in's API and output classes end to end against an in-process WorkspaceServer,
 * which each test seeds with projects and limits before checking what the server stored. The
 * constructor points the "dev" environment at that server before any host is built, so APIs and
 * outputs created later send their requests there. The test class also serves as the output
 * listener: it records each progress report and cancels a shared token source. Reflection reaches
 * the output's private API, selected project and OutputAsync, so tests bypass the interactive
 * preparation step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CamtasiaOnline;
using CamtasiaOnline.Api;
using CommonManagedRes;
using ObsaDex.ExtensibilityFramework.Plugins.Output;
using OnlineWorkspace;
using PluginCommon.Utils;
using Xunit;

/// <summary>
/// The share through the plug-in's own classes against the server stand-in.
/// </summary>
public sealed class ShareTests : IDisposable, IOutputListener
{
	/// <summary>
	/// The server accepts only this token; CreateApi("refused") shows what a rejected token yields.
	/// </summary>
	private const string _token = "token";
	/// <summary>
	/// xUnit builds a new instance of this class for every test, so each test gets its own server,
	/// which Dispose stops.
	/// </summary>
	private readonly WorkspaceServer _server = new WorkspaceServer(0, _token);
	/// <summary>
	/// A unique temporary folder per test serves as the hosts' data folder, holding the generated
	/// files and the preferences that LastUsedProjectId reads.
	/// </summary>
	private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
	/// <summary>
	/// Percentages in the order they are reported, asserted as exact sequences.
	/// </summary>
	private readonly List<int> _progress = new List<int>();
	/// <summary>
	/// Cancelled by the first progress report, but only calls given its Token are affected; the
	/// others pass CancellationToken.None.
	/// </summary>
	private readonly CancellationTokenSource _cancelOnProgress = new CancellationTokenSource();
	private readonly ExampleHost _host;

	public ShareTests()
	{
		// This must run before any ExampleHost exists; the "dev" case of
		// ServerEnvironmentPicksBaseUrl expects endpoints built on this server's address.
		Environment.SetEnvironmentVariable("ONLINE_WORKSPACE_DEV_URL", _server.BaseUrl);
		Directory.CreateDirectory(_folder);
		_host = new ExampleHost("dev", _folder, _token);
	}

	public void Dispose()
	{
		_server.Dispose();
	}

	/// <summary>
	/// fileIndex is ignored, and every report cancels _cancelOnProgress, so the listener both
	/// records progress and triggers cancellation.
	/// </summary>
	void IOutputListener.ReportOutputProgress(int percent, int fileIndex)
	{
		_progress.Add(percent);
		_cancelOnProgress.Cancel();
	}

	/// <summary>
	/// Each call builds a fresh host so a test can supply another token.
	/// </summary>
	private CamtasiaOnlineApi CreateApi(string token = _token)
	{
		ExampleHost host = new ExampleHost("dev", _folder, token);
		CamtasiaOnlineApi api = new CamtasiaOnlineApi(host, new WebRequestRetryer(host, "title"));
		api.SetAccessToken(host.GetAuthenticationInfo().AccessToken);
		return api;
	}

	private FileMetadata CreateFile(int size)
	{
		byte[] bytes = new byte[size];
		// Seeding with the size makes files of equal size identical, and the tests compare the
		// server's stored bytes with the file.
		new Random(size).NextBytes(bytes);
		string path = Path.Combine(_folder, Guid.NewGuid() + ".mp4");
		File.WriteAllBytes(path, bytes);
		return new FileMetadata { FilePath = path, Format = FileFormat.Mp4 };
	}

	/// <summary>
	/// OutputAsync as the host reaches it, with the token set and the project picked as
	/// PrepareOutputAsync (WPF, not under Mono) leaves them.
	/// </summary>
	private Task<OutputResultInfo> OutputAsync(Project picked, IOutputListener listener, CancellationToken cancelToken, params FileMetadata[] files)
	{
		// Single also asserts that the plug-in yields exactly one output for the "share" key.
		CamtasiaOnlineOutput output = (CamtasiaOnlineOutput)new CamtasiaOnlinePlugin().Load(_host, "share").Single();
		BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
		((CamtasiaOnlineApi)typeof(CamtasiaOnlineOutput).GetField("_api", flags).GetValue(output)).SetAccessToken(_host.GetAuthenticationInfo().AccessToken);
		// OutputAsync uploads to whichever project is set here.
		typeof(CamtasiaOnlineOutput).GetField("_selectedProject", flags).SetValue(output, picked);
		// Invoke returns the task unawaited, so failures raised after the method starts surface
		// only when the caller awaits it.
		return (Task<OutputResultInfo>)typeof(CamtasiaOnlineOutput).GetMethod("OutputAsync", flags).Invoke(output, new object[] { files, listener, cancelToken });
	}

	private string LastUsedProjectId()
	{
		// This returns null while no output has recorded a project.
		return new PreferencesManager<Preferences>(Path.Combine(_folder, new CamtasiaOnlinePlugin().Id, "CamtasiaOnlinePreferences.xml")).Preferences.LastUsedProjectId;
	}

	[Theory]
	[InlineData("live", "https://app.example")]
	[InlineData("stage", "https://app-stage.example")]
	[InlineData("dev", null)]
	public void ServerEnvironmentPicksBaseUrl(string environment, string baseUrl)
	{
		// A null baseUrl marks the "dev" case, which resolves to the local server.
		Assert.Equal((baseUrl ?? _server.BaseUrl) + "/api/v1/library/projects", new Endpoints(new ExampleHost(environment, _folder, _token)).GetOwnedProjectsEndpoint);
	}

	[Fact]
	public async Task ProjectListHasNewProjectFirstThenWritableProjects()
	{
		_server.AddProject("mine", "write", true);
		_server.AddProject("mine, read only", "read", true);
		_server.AddProject("shared", "Admin", false);
		_server.AddProject("shared, read only", "read", false);

		List<Project> projects = await CreateApi().GetProjectsAsync();

		// Projects with read permission are dropped whether owned or shared, and the new-project
		// entry comes first.
		Assert.Equal(new[] { PluginResources.CamtasiaOnline_ShareToNewProject, "mine", "shared" }, projects.Select(p => p.Name));
		// With a rejected token the list falls back to the default project alone.
		Assert.Same(Project.DefaultProject, Assert.Single(await CreateApi("refused").GetProjectsAsync()));
	}

	[Fact]
	public async Task FeatureSwitchFollowsServer()
	{
		Assert.True(await CreateApi().GetFeatureSwitchEndpointResponseAsync());
		_server.SimpleProjectSharing = false;
		Assert.False(await CreateApi().GetFeatureSwitchEndpointResponseAsync());
	}

	[Fact]
	public async Task UploadSendsChunksToNewThenToExistingProject()
	{
		// 3,146,728 bytes, which produces the two progress reports 99 and 100 asserted below.
		FileMetadata file = CreateFile(3145728 + 1000);

		(bool success, long? limit, string projectId, string sceneUrl) = await CreateApi().UploadAsync(file, Project.DefaultProject.Id, 0, this, CancellationToken.None);

		// Uploading to the default project's id made the server create one project.
		StoredProject created = Assert.Single(_server.Projects);
		Assert.True(success);
		Assert.Null(limit);
		Assert.Equal(created.Id, projectId);
		Assert.Equal(_server.BaseUrl + "/app/projects/" + created.Id + "/" + created.Scenes.Keys.Single(), sceneUrl);
		Assert.Equal(File.ReadAllBytes(file.FilePath), created.Scenes.Values.Single());
		Assert.Equal(new[] { 99, 100 }, _progress);

		(success, _, projectId, _) = await CreateApi().UploadAsync(CreateFile(10), created.Id, 1, this, CancellationToken.None);

		Assert.True(success);
		Assert.Equal(created.Id, projectId);
		Assert.Equal(2, created.Scenes.Count);
	}

	[Theory]
	[InlineData(true, 100L)]
	[InlineData(false, -1L)]
	public async Task TooLargeUploadGivesServerLimitOrMinusOne(bool sendsLimit, long expectedLimit)
	{
		// A 101-byte file exceeds this limit by one byte.
		_server.MaxPayloadSize = 100;
		_server.SendsMaxPayloadSize = sendsLimit;

		(bool success, long? limit, _, _) = await CreateApi().UploadAsync(CreateFile(101), Project.DefaultProject.Id, 0, this, CancellationToken.None);

		Assert.False(success);
		// The server's limit comes back when it sends one, and -1 when it does not.
		Assert.Equal(expectedLimit, limit);
		Assert.Empty(_server.Projects);
	}

	[Fact]
	public async Task OutputSendsLaterFilesToTheProjectTheFirstCreated()
	{
		FileMetadata first = CreateFile(100);
		FileMetadata second = CreateFile(200);

		// The success path ends by opening the browser, which Mono cannot do here.
		await Record.ExceptionAsync(() => OutputAsync(Project.DefaultProject, this, CancellationToken.None, first, second));

		StoredProject created = Assert.Single(_server.Projects);
		// Scenes keep upload order: the first file, then the second.
		Assert.Equal(new[] { File.ReadAllBytes(first.FilePath), File.ReadAllBytes(second.FilePath) }, created.Scenes.Values);
		Assert.Equal(created.Id, LastUsedProjectId());
	}

	[Fact]
	public async Task OutputFailsWhenRefusedAndStopsWhenCancelled()
	{
		StoredProject readOnly = _server.AddProject("read only", "read", true);
		StoredProject writable = _server.AddProject("writable", "write", true);

		OutputResultInfo failed = await OutputAsync(new Project { Id = readOnly.Id }, this, CancellationToken.None, CreateFile(100));
		// The first file's progress report cancels the token, so the second file is never sent.
		OutputResultInfo cancelled = await OutputAsync(new Project { Id = writable.Id }, this, _cancelOnProgress.Token, CreateFile(100), CreateFile(200));

		Assert.Equal(OutputResult.Failed, failed.Result);
		Assert.Equal(PluginResources.CamtasiaOnline_UploadFailed, failed.FailureMessage);
		Assert.Equal(OutputResult.Cancelled, cancelled.Result);
		Assert.Single(writable.Scenes);
		// Neither the failed nor the cancelled run records a last-used project.
		Assert.Null(LastUsedProjectId());
	}
}
