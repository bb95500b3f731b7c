/*
 * Appends timestamped lines to a per-user log file under local application data; a lock serializes
 * writes and any failure is swallowed.
 */
namespace RalmeMex.WinUI3;

public static class Diagnostics
{
    private static readonly object Gate = new();
    private static readonly string LogPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "RalmeMex.WinUI3",
        "app.log");

    public static void Log(string message)
    {
        try
        {
            lock (Gate)
            {
                // Runs on every call, so a deleted log folder is recreated by the next write.
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!);
                File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }
        catch
        {
            // Keep diagnostics non-fatal.
        }
    }
}
