/// <summary>
/// Settings fixed when the application starts.
/// </summary>
public static class AppStartSettings
{
    /// <summary>
    /// The version of this build, from the assembly version. Shown on the intro screen and sent to
    /// the server, where a room's host and its players must match.
    /// </summary>
    public static string BuildVersion()
    {
        return typeof(AppStartSettings).Assembly.GetName().Version.ToString();
    }
}
