using System;
using System.IO;

namespace JMine2;

/// <summary>
/// The game log: one file a game in the logs folder beside the program, named after the time it
/// was made. The first line is the board as MapConverter text; each later line is appended as it
/// comes, so a game dropped unfinished leaves no file open.
/// </summary>
public class Logger
{
    private readonly string _path;

    public Logger(uint width, sbyte[] map)
    {
        var folder = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "logs"));
        _path = Path.Combine(folder.FullName, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".log");
        Write(MapConverter.ToString(width, map));
    }

    public void Log(TimeSpan elapsed, string action, string message)
        =>
        Write($"{elapsed}\t{action}\t{message}");

    public void Close(TimeSpan elapsed, string message)
        =>
        Write($"{elapsed}\t{message}");

    private void Write(string line)
        =>
        File.AppendAllText(_path, line + Environment.NewLine);
}
