/// <summary>
/// <code>
/// SnagitVersionConstants.cs
///
/// Sets Snagit strings with version information for the current release as well as previous major version.
///
/// </code>
/// </summary>

using System;

internal static class SnagitVersionConstants
{
  /// <summary>
  /// Parses CurrVersion on every access, giving a new Version instance each time; the string must
  /// stay a valid dotted numeric form or the getter throws.
  /// </summary>
  public static Version CurrVersionAsVersion => new(CurrVersion);

  public const string CurrYear = "2026";
  public const string CurrMajor = "25";
  /// <summary>
  /// Display year can differ from CurrYear, e.g. 2025 here versus 2026.
  /// </summary>
  public const string CurrDisplayVersion = "2025";
  public const string CurrMinor = "4";
  public const string CurrMaint = "3";
  public const string CurrBuildNum = "11338";

  /// <summary>
  /// Must match CurrMajor.CurrMinor.CurrMaint.CurrBuildNum; it is not built from them, so edit both
  /// together.
  /// </summary>
  public const string CurrVersion = "25.4.3.11338";
  public const string CurrVersionNoBuild = "25.4.3";
  public const string CurrVersionNumber = "25.4";

  public const string PrevMajor = "24";

  public const string ProductName = "Snagit";
  public const string CompanyName = "ObsaDex Corporation";
  public const string ProductNameWithMajorVersion = "Snagit 25";
  public const string ProductNameWithMajorDisplayVersion = "Snagit 2025";

}
