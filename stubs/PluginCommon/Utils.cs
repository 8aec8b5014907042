// Stand-in for the shared plug-in helper libraries that this repository does not hold: credentials,
// data types, the request retryer, preferences, native calls and the help redirect. Only the
// members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ObsaDex.ExtensibilityFramework.Plugins;
using ObsaDex.ExtensibilityFramework.Plugins.Output;
using PluginCommon.DataTypes;
using PluginCommon.UI;

namespace Routines.Utils
{
	/// <summary>
	/// Keeps a credential protected in memory.
	/// </summary>
	public sealed class SecureCredential
	{
		private readonly SecureString _credential = new SecureString();

		public SecureCredential(string credential)
		{
			foreach (char c in credential)
			{
				_credential.AppendChar(c);
			}
			_credential.MakeReadOnly();
		}

		/// <summary>
		/// A plain copy; clear it with ClearDecryptedCredential when done.
		/// </summary>
		public char[] GetDecryptedCredential()
		{
			IntPtr plain = Marshal.SecureStringToGlobalAllocUnicode(_credential);
			try
			{
				char[] copy = new char[_credential.Length];
				Marshal.Copy(plain, copy, 0, copy.Length);
				return copy;
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocUnicode(plain);
			}
		}

		public static void ClearDecryptedCredential(char[] credential)
		{
			Array.Clear(credential, 0, credential.Length);
		}
	}
}

namespace PluginCommon
{
	public static class FileFormatExtensions
	{
		public static IEnumerable<string> GetExtensions(this FileFormat format)
		{
			return new[] { "." + format.ToString().ToLowerInvariant() };
		}
	}
}

namespace PluginCommon.DataTypes
{
	public sealed class OAuthAuthenticationInfo
	{
		public Routines.Utils.SecureCredential AccessToken { get; set; }
	}

	public enum MessageBoxImageType
	{
		Information,
		Warning
	}

	/// <summary>
	/// The server environment; decides where help redirects go.
	/// </summary>
	public sealed class Server
	{
		private Server(string redirectBaseUrl)
		{
			RedirectBaseUrl = redirectBaseUrl;
		}

		public string RedirectBaseUrl { get; }

		public static Server FromString(string environment)
		{
			return new Server(environment switch
			{
				"live" => "https://redirect.example",
				"stage" => "https://redirect-stage.example",
				_ => "https://redirect-dev.example",
			});
		}
	}
}

namespace PluginCommon.Utils
{
	/// <summary>
	/// Runs a request, tries it again after a connection failure and at last asks the user.
	/// </summary>
	public sealed class WebRequestRetryer
	{
		private const int _tries = 3;
		private readonly IPluginContext _pluginContext;
		private readonly string _title;

		public WebRequestRetryer(IPluginContext pluginContext, string title)
		{
			_pluginContext = pluginContext;
			_title = title;
		}

		/// <summary>
		/// The response whatever its status, or null when the user gives up after failed tries.
		/// Cancellation is not retried.
		/// </summary>
		public async Task<HttpResponseMessage> DoRequestAsync(Func<Task<HttpResponseMessage>> request, CancellationToken cancelToken)
		{
			for (int attempt = 1; ; ++attempt)
			{
				try
				{
					return await request().ConfigureAwait(false);
				}
				catch (HttpRequestException ex)
				{
					if (attempt % _tries == 0 && PluginMessageBoxWrapper.ShowModal(_pluginContext.GetParentWindowHwnd(), _title, "The server could not be reached.", ex.Message, MessageBoxImageType.Warning, "Retry", "Cancel") != PluginDialogResult.OK)
					{
						return null;
					}
				}
				await Task.Delay(500, cancelToken).ConfigureAwait(false);
			}
		}
	}

	/// <summary>
	/// Loads T from an XML file, or a new T when there is none, and writes it back.
	/// </summary>
	public sealed class PreferencesManager<T> where T : new()
	{
		private readonly string _filePath;
		private readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));

		public PreferencesManager(string filePath)
		{
			_filePath = filePath;
			if (File.Exists(filePath))
			{
				using (FileStream stream = File.OpenRead(filePath))
				{
					Preferences = (T)_serializer.Deserialize(stream);
				}
			}
			else
			{
				Preferences = new T();
			}
		}

		public T Preferences { get; }

		public void Write()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
			using (FileStream stream = File.Create(_filePath))
			{
				_serializer.Serialize(stream, Preferences);
			}
		}
	}

	public static class NativeMethods
	{
		[DllImport("wininet.dll")]
		private static extern bool InternetGetConnectedState(out int flags, int reserved);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		public static bool IsConnectedToInternet()
		{
			return InternetGetConnectedState(out _, 0);
		}
	}

	public static class RedirectBuilder
	{
		public static string GetRedirectUrl(Server server, string target, string product, string version)
		{
			return server.RedirectBaseUrl + "/?target=" + Uri.EscapeDataString(target) + "&product=" + Uri.EscapeDataString(product) + "&version=" + Uri.EscapeDataString(version);
		}
	}

	public static class UtilityMethods
	{
		/// <summary>
		/// The version of the host program, the entry assembly.
		/// </summary>
		public static string GetProductVersion()
		{
			return Assembly.GetEntryAssembly().GetName().Version.ToString();
		}
	}
}
