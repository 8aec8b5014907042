/*
 * Keeps one version string as a compile-time constant for internal use.
 */
namespace Selection
{
    internal static class VersionConstants
    {
        public const string CurrentVersion = "24.0.6.11338";
    }
}
