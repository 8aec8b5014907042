using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ObsaDex.ExtensibilityFramework
{
    /// <summary>
    /// A module that a plug-in hands to the host, such as an output.
    /// </summary>
    public interface IFeatureModule
    {
    }

    /// <summary>
    /// The host's contexts, asked for by type.
    /// </summary>
    public interface IAppContextProvider
    {
        T GetContext<T>();
    }

    /// <summary>
    /// Base of every plug-in. The host creates it, then calls Load once.
    /// </summary>
    public abstract class ObsaDexPlugin
    {
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract Icon PluginIcon { get; }

        protected IAppContextProvider ContextProvider { get; private set; }

        protected abstract IEnumerable<IFeatureModule> CreateModules(string moduleId);

        /// <summary>
        /// Hands the plug-in the host's contexts and returns the modules it creates.
        /// </summary>
        public IReadOnlyList<IFeatureModule> Load(IAppContextProvider contextProvider, string moduleId)
        {
            ContextProvider = contextProvider;
            return CreateModules(moduleId).ToList();
        }
    }
}
