/*
 * Compile-time string constants naming the company, product and current version, usable only
 * inside this assembly.
 */
namespace ObsaDex.DependencyInjection.Properties
{
    internal class VersionConstants
    {
        public const string CompanyName = "ObsaDex Corporation";
        public const string ProductName = "ObsaDex.DependencyInjection.DryIoc";
        public const string CurrentVersion = "1.0.0.11338";
    }
}
