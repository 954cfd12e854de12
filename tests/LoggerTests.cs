/*
 * Checks that a Logger writes the map on its first line, then one line for each Log call and one
 * for Close, in order.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace JMine2.Tests;

public class LoggerTests
{
    [Fact]
    public void LogFileHoldsTheMapThenEachCallThenTheEnd()
    {
        sbyte[] map = [-1, 1, 1, 1];
        var folder = Path.Combine(AppContext.BaseDirectory, "logs");
        // Files already in the logs folder are noted first, so the new log is found as the single
        // file that was not there before.
        var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : [];

        var logger = new Logger(2, map);
        logger.Log(TimeSpan.FromSeconds(1), "Flip", "3 success.");
        logger.Log(TimeSpan.FromSeconds(2), "SwitchFlag", "0 success, Flag = True.");
        logger.Close(TimeSpan.FromSeconds(3), "Win.");

        var lines = File.ReadAllLines(Assert.Single(Directory.GetFiles(folder).Except(before)));
        Assert.Equal(4, lines.Length);
        // The first line must read back as the same map and width.
        Assert.Equal(map, MapConverter.ToMap(lines[0], out var width));
        Assert.Equal(2u, width);
        Assert.Contains("Flip", lines[1]);
        Assert.Contains("3 success.", lines[1]);
        Assert.Contains("SwitchFlag", lines[2]);
        Assert.Contains("0 success, Flag = True.", lines[2]);
        Assert.Contains("Win.", lines[3]);
    }
}
