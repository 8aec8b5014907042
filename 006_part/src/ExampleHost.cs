// Example host: does the host program's part for the share plug-in and no more. Its sign-in is a
// plain stand-in for the sign-in service: signed in when WORKSPACE_ACCESS_TOKEN holds a token.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CamtasiaOnline;
using ObsaDex.ExtensibilityFramework;
using ObsaDex.ExtensibilityFramework.Plugins;
using ObsaDex.ExtensibilityFramework.Plugins.Output;
using PluginCommon.DataTypes;
using Routines.Utils;

[assembly: AssemblyVersion(SnagitVersionConstants.CurrVersion)]
[assembly: AssemblyCompany(SnagitVersionConstants.CompanyName)]
[assembly: AssemblyProduct(SnagitVersionConstants.ProductName)]

internal sealed class ExampleHost : IAppContextProvider, IPluginContext, ISignInContext<OAuthAuthenticationInfo>, IOutputListener
{
  private readonly string _serverEnvironment;
  private readonly string _preferencesRoot;
  private readonly string _accessToken;

  public ExampleHost(string serverEnvironment, string preferencesRoot, string accessToken)
  {
    _serverEnvironment = serverEnvironment;
    _preferencesRoot = preferencesRoot;
    _accessToken = accessToken;
  }

  public T GetContext<T>() => (T)(object)this;

  public string GetProductName() => SnagitVersionConstants.ProductName;
  public string GetProductDisplayName() => SnagitVersionConstants.ProductNameWithMajorDisplayVersion;
  public string GetServerEnvironment() => _serverEnvironment;
  public string GetPreferencesDirectory(string pluginId) => Path.Combine(_preferencesRoot, pluginId);
  public IntPtr GetParentWindowHwnd() => IntPtr.Zero;

  public bool IsSignedIn() => !string.IsNullOrEmpty(_accessToken);
  public OAuthAuthenticationInfo GetAuthenticationInfo() => new OAuthAuthenticationInfo { AccessToken = new SecureCredential(_accessToken) };
  /// <summary>
  /// The stand-in has no sign-in page: only the token from the environment signs in.
  /// </summary>
  public bool SignIn() => IsSignedIn();

  public void ReportOutputProgress(int percent, int fileIndex) => Console.WriteLine($"file {fileIndex}: {percent}%");

  /// <summary>
  /// Arguments: [--server live|stage|dev] file...
  /// </summary>
  [STAThread]
  private static void Main(string[] args)
  {
    bool named = args.Length > 1 && args[0] == "--server";
    ExampleHost host = new ExampleHost(named ? args[1] : "dev",
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SnagitVersionConstants.ProductName),
      Environment.GetEnvironmentVariable("WORKSPACE_ACCESS_TOKEN"));
    ObsaDexOutput output = (ObsaDexOutput)new CamtasiaOnlinePlugin().Load(host, "share").Single();
    FileMetadata[] files = args.Skip(named ? 2 : 0).Select(path => new FileMetadata
    {
      FilePath = path,
      Format = (FileFormat)Enum.Parse(typeof(FileFormat), Path.GetExtension(path).TrimStart('.'), true)
    }).ToArray();

    OutputResultInfo result = UiThreadContext.Run(() => output.ShareAsync(Path.GetFileNameWithoutExtension(files[0].FilePath), files, false, host, CancellationToken.None));
    Console.WriteLine($"result: {result.Result} {result.FailureMessage}");
    Console.WriteLine($"clipboard: {result.ClipboardData}");
    Console.WriteLine($"output locations: {string.Join(" ", result.OutputLocations ?? Enumerable.Empty<string>())}");
  }

  /// <summary>
  /// Makes the calling thread the share's UI thread, as in a host, so that the plug-in's dialogs
  /// come back to it after each await.
  /// </summary>
  private sealed class UiThreadContext : SynchronizationContext
  {
    private readonly BlockingCollection<(SendOrPostCallback, object)> _posted = new BlockingCollection<(SendOrPostCallback, object)>();

    public override void Post(SendOrPostCallback d, object state) => _posted.Add((d, state));

    public static T Run<T>(Func<Task<T>> run)
    {
      UiThreadContext context = new UiThreadContext();
      SetSynchronizationContext(context);
      Task<T> task = run();
      task.ContinueWith(_ => context._posted.CompleteAdding(), TaskScheduler.Default);
      foreach ((SendOrPostCallback d, object state) in context._posted.GetConsumingEnumerable())
      {
        d(state);
      }
      return task.GetAwaiter().GetResult();
    }
  }
}
