/*
 * Holds the app's version and build-date constants and compares versions by their first two
 * dot-separated parts only.
 */
using System;
using System.Globalization;

public static class VersionNumber
{
    public const string Version = "1.3.2";
    public const string BuildDate = "2017-06-01";

    public static int DaysSinceBuild
    {
        get
        {
            // Whole days from the parsed build date to local now; ParseExact throws if the
            // constant doesn't fit the pattern.
            return (DateTime.Now - DateTime.ParseExact(BuildDate, "yyyy-MM-dd", CultureInfo.InvariantCulture)).Days;
        }
    }

    // "1.3.2" -> "1.3"
    public static string GetMainBuildNumber(string version)
    {
        if (string.IsNullOrEmpty(version))
            return string.Empty;
        string[] parts = version.Split('.');
        // With fewer than two parts, such as "7", the input comes back unchanged.
        return parts.Length >= 2 ? parts[0] + "." + parts[1] : version;
    }

    public static bool EqualsMainBuildNumber(string version)
    {
        // Null or empty never matches.
        return !string.IsNullOrEmpty(version) && GetMainBuildNumber(version) == GetMainBuildNumber(Version);
    }
}
