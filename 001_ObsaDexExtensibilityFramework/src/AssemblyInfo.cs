using System.Reflection;
using ObsaDex.ExtensibilityFramework;

[assembly: AssemblyVersion(VersionConstants.CurrVersion)]
