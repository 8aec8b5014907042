using System;

namespace ObsaDex.ExtensibilityFramework.Plugins
{
    /// <summary>
    /// What the host tells a plug-in about itself.
    /// </summary>
    public interface IPluginContext
    {
        string GetProductName();
        string GetProductDisplayName();
        /// <summary>
        /// "live", "stage" or another name for a development server.
        /// </summary>
        string GetServerEnvironment();
        string GetPreferencesDirectory(string pluginId);
        IntPtr GetParentWindowHwnd();
    }

    /// <summary>
    /// The host's sign-in service.
    /// </summary>
    public interface ISignInContext<T>
    {
        bool IsSignedIn();
        T GetAuthenticationInfo();
        /// <summary>
        /// Lets the user sign in; true when signed in afterwards.
        /// </summary>
        bool SignIn();
    }
}
