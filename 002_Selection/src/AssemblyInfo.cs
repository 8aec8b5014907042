using System.Reflection;
using Selection;

[assembly: AssemblyVersion(VersionConstants.CurrentVersion)]
