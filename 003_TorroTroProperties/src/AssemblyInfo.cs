using System.Reflection;
using TorroTro.Properties;

[assembly: AssemblyVersion(VersionConstants.CurrentVersion)]
[assembly: AssemblyCompany(VersionConstants.CompanyName)]
[assembly: AssemblyProduct(VersionConstants.ProductName)]
