using System.Reflection;
using ObsaDex.DependencyInjection.Properties;

[assembly: AssemblyVersion(VersionConstants.CurrentVersion)]
[assembly: AssemblyCompany(VersionConstants.CompanyName)]
[assembly: AssemblyProduct(VersionConstants.ProductName)]
