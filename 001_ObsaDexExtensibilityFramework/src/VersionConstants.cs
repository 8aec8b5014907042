/*
 * Exposes a year and a version number as compile-time string constants.
 */
namespace ObsaDex.ExtensibilityFramework
{
    public static class VersionConstants
    {
        public const string CurrYear = "2024";
        /// <summary>
        /// Const values are copied into calling assemblies when they compile, so changing one
        /// requires recompiling those callers.
        /// </summary>
        public const string CurrVersion = "5.0.0.11338";
    }
}
