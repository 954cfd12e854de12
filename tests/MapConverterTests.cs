/*
 * Tests that MapConverter text gives back the map and width, stops widths above 255 at 255, and is
 * refused once altered.
 */
using System;
using Xunit;

namespace JMine2.Tests;

public class MapConverterTests
{
    // 3 wide, 3 high: mines at the two top corners, the counts CreateMap would give the rest.
    private static readonly sbyte[] MAP = [-1, 2, -1, 1, 2, 1, 0, 0, 0];

    [Fact]
    public void ToMapGivesBackTheWidthAndCellsOfToString()
    {
        var map = MapConverter.ToMap(MapConverter.ToString(3, MAP), out var width);

        Assert.Equal(3u, width);
        Assert.Equal(MAP, map);
    }

    [Fact]
    public void WidthUpTo255ComesBackWholeAndWiderComesBackAs255()
    {
        MapConverter.ToMap(MapConverter.ToString(150, MAP), out var width);
        // A width of 300 exceeds 255, so the width read back is expected to stop at 255.
        MapConverter.ToMap(MapConverter.ToString(300, MAP), out var clamped);

        Assert.Equal(150u, width);
        Assert.Equal(255u, clamped);
    }

    [Fact]
    public void ChangedTextIsRefused()
    {
        var text = MapConverter.ToString(3, MAP).ToCharArray();
        var middle = text.Length / 2;
        // The middle character is swapped for 'A' or 'B', whichever differs, so only the content
        // changes from what ToString produced.
        text[middle] = text[middle] == 'A' ? 'B' : 'A';

        Assert.ThrowsAny<Exception>(() => MapConverter.ToMap(new string(text), out _));
    }
}
