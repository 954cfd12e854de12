/*
 * Runs one minesweeper game as a WPF dependency object: CreateMap builds the grid, Flip,
 * SwitchFlag and Sweep apply player actions, and Win or Doom end the game. Blocks is stored
 * row-major, so index = y * Width + x in every lookup. Flip and Sweep call each other during
 * cascades, and a depth argument limits logging and the win check to the outermost call. A
 * Stopwatch measures play time from the first flip, and a dispatcher timer publishes it as
 * ElapsedSeconds.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace JMine2;

public class MineSweeper : DependencyObject
{
    /// <summary>
    /// Read-only dependency properties let bindings observe these values while only this class can
    /// set them through the keys.
    /// </summary>
    private static readonly DependencyPropertyKey CurrentMineCountPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(CurrentMineCount), typeof(int), typeof(MineSweeper), new PropertyMetadata());
    /// <summary>
    /// Starts at TotalMineCount, drops with each flag placed and rises with each flag removed, so
    /// it goes negative when flags outnumber mines.
    /// </summary>
    public int CurrentMineCount
    {
        get => (int)GetValue(CurrentMineCountPropertyKey.DependencyProperty);
        private set => SetValue(CurrentMineCountPropertyKey, value);
    }

    private static readonly DependencyPropertyKey StatePropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(State), typeof(MineSweeperState), typeof(MineSweeper), new PropertyMetadata());
    public MineSweeperState State
    {
        get => (MineSweeperState)GetValue(StatePropertyKey.DependencyProperty);
        private set => SetValue(StatePropertyKey, value);
    }

    private static readonly DependencyPropertyKey ElapsedSecondsPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(ElapsedSeconds), typeof(uint), typeof(MineSweeper), new PropertyMetadata());
    public uint ElapsedSeconds
    {
        get => (uint)GetValue(ElapsedSecondsPropertyKey.DependencyProperty);
        set => SetValue(ElapsedSecondsPropertyKey, value);
    }

    public uint Width { get; private set; }
    public uint Height { get; private set; }
    public uint TotalMineCount { get; private set; }
    /// <summary>
    /// True from CreateMap until Win or Doom; both end methods check it, so a game ends only once.
    /// </summary>
    public bool IsRunning { get; private set; }
    public Block[] Blocks { get; private set; } = Array.Empty<Block>();

    private readonly DispatcherTimer TIMER;
    private readonly Stopwatch SW = new();
    private Logger? _logger;

    public MineSweeper()
    {
        // The timer runs from construction onward and only copies the stopwatch, so the shown
        // value holds still while the stopwatch is reset or stopped; four ticks per second keep it
        // within a quarter second.
        TIMER = new(DispatcherPriority.Send) { Interval = TimeSpan.FromSeconds(0.25), IsEnabled = true };
        TIMER.Tick += (s, e) => ElapsedSeconds = (uint)SW.Elapsed.TotalSeconds;
    }

    /// <summary>
    /// Rebuilds with the last size and mine count, and keeps logging on only if the previous game
    /// had a logger.
    /// </summary>
    public bool CreateMap()
        =>
        CreateMap(Width, Height, TotalMineCount, _logger != null);

    public bool CreateMap(uint width, uint height, uint count, bool log)
    {
        // A minimum of 2 per side keeps the Width - 2 and Height - 2 indexes in CalculateBlocks
        // and GetNeighbors inside the grid.
        Width = width < 2 ? 2 : width;
        Height = height < 2 ? 2 : height;

        var blockCount = Width * Height;
        var limitCount = (Width - 1) * (Height - 1);

        // Mines are clamped to 1 .. (Width - 1) * (Height - 1): a 9 x 9 board allows at most 64 of
        // its 81 cells and a 2 x 2 board allows 1. At least one free cell remains, so
        // AllocateMines can finish; a count of 0 becomes 1.
        TotalMineCount = count <= 0 ? 1 : count > limitCount ? limitCount : count;
        CurrentMineCount = (int)TotalMineCount;

        var map = AllocateMines();
        CalculateBlocks(ref map);

        uint index = 0;
        Blocks = new Block[blockCount];
        // foreach over a 2D array goes row by row, which matches the y * Width + x index used by
        // GetBlock.
        foreach (var number in map)
            Blocks[index] = new Block(index++, number);

        _logger = null;
        if (log)
            _logger = new(Width, [.. Blocks.Select(b => b.Number)]);

        // The stopwatch starts only on the first Flip, so time spent on a Ready board is not
        // counted.
        SW.Reset();
        State = MineSweeperState.Ready;
        IsRunning = true;

        return true;
    }

    private sbyte[,] AllocateMines()
    {
        var result = new sbyte[Height, Width];
        // i advances only when a new cell becomes a mine and repeat picks are retried, so the loop
        // ends with exactly TotalMineCount distinct mines.
        for (int i = 0; i < TotalMineCount;)
        {
            var (x, y) = GetRandomPosition();
            if (result[y, x] != -1)
            {
                result[y, x] = -1;
                i++;
            }
        }
        return result;
    }

    private (uint x, uint y) GetRandomPosition()
        =>
        ((uint)Random.Shared.Next(0, (int)Width), (uint)Random.Shared.Next(0, (int)Height));

    /// <summary>
    /// Replaces each non-mine cell with its number of -1 neighbours, handling corners, edges and
    /// the interior separately with 3, 5 and 8 neighbour lists so that no index leaves the grid.
    /// Numbers written earlier are 0 to 8, so updating in place never mistakes a number for a mine.
    /// </summary>
    private void CalculateBlocks(ref sbyte[,] map)
    {
        uint xlast = Width - 1, xlast2 = Width - 2;
        uint ylast = Height - 1, ylast2 = Height - 2;

        if (map[0, 0] != -1)
            map[0, 0] = (sbyte)new sbyte[] { map[0, 1], map[1, 0], map[1, 1] }.Count(x => x == -1);
        if (map[0, xlast] != -1)
            map[0, xlast] = (sbyte)new sbyte[] { map[0, xlast2], map[1, xlast], map[1, xlast2] }.Count(x => x == -1);
        if (map[ylast, 0] != -1)
            map[ylast, 0] = (sbyte)new sbyte[] { map[ylast2, 0], map[ylast2, 1], map[ylast, 1] }.Count(x => x == -1);
        if (map[ylast, xlast] != -1)
            map[ylast, xlast] = (sbyte)new sbyte[] { map[ylast2, xlast2], map[ylast2, xlast], map[ylast, xlast2] }.Count(x => x == -1);

        for (int x = 1; x < xlast; x++)
        {
            if (map[0, x] != -1)
                map[0, x] = (sbyte)new sbyte[] { map[0, x - 1], map[1, x - 1], map[1, x], map[1, x + 1], map[0, x + 1] }.Count(x => x == -1);
        }
        for (int x = 1; x < xlast; x++)
        {
            if (map[ylast, x] != -1)
                map[ylast, x] = (sbyte)new sbyte[] { map[ylast, x - 1], map[ylast2, x - 1], map[ylast2, x], map[ylast2, x + 1], map[ylast, x + 1] }.Count(x => x == -1);
        }
        for (int y = 1; y < ylast; y++)
        {
            if (map[y, 0] != -1)
                map[y, 0] = (sbyte)new sbyte[] { map[y - 1, 0], map[y - 1, 1], map[y, 1], map[y + 1, 1], map[y + 1, 0] }.Count(x => x == -1);
        }
        for (int y = 1; y < ylast; y++)
        {
            if (map[y, xlast] != -1)
                map[y, xlast] = (sbyte)new sbyte[] { map[y - 1, xlast], map[y - 1, xlast2], map[y, xlast2], map[y + 1, xlast2], map[y + 1, xlast] }.Count(x => x == -1);
        }

        for (int y = 1; y < ylast; y++)
        {
            for (int x = 1; x < xlast; x++)
            {
                if (map[y, x] != -1)
                    map[y, x] = (sbyte)new sbyte[] {
                        map[y - 1, x - 1], map[y - 1, x], map[y - 1, x + 1],
                        map[y, x - 1], map[y, x + 1],
                        map[y + 1, x - 1], map[y + 1, x], map[y + 1, x + 1] }
                    .Count(x => x == -1);
            }
        }
    }

    /// <summary>
    /// sweep is the cascade depth: 0 for a player action and higher when called from Sweep. Flipped
    /// or flagged blocks are refused, and the refusal is logged only at depth 0.
    /// </summary>
    public bool Flip(Block block, int sweep = 0)
    {
        if (block.IsFlipped || block.IsFlagged == true)
        {
            if (sweep == 0)
                LogFailed(nameof(Flip), block, block.IsFlipped ? "already flipped" : "flagged");
            return false;
        }

        // The first successful flip of a game starts play and the stopwatch.
        if (State == MineSweeperState.Ready)
        {
            State = MineSweeperState.Playing;
            Log("Start", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            SW.Start();
        }

        block.IsFlipped = true;

        if (sweep == 0)
            LogSuccess(nameof(Flip), block);

        if (block.IsMine)
        {
            Doom();

            if (sweep == 0)
                LogEnd("Doomed.");
        }
        else if (block.Number == 0)
        {
            // A blank cell opens its neighbours through Sweep with auto set, and a Number of 0
            // always meets Sweep's flag requirement; blank neighbours continue the cascade.
            Sweep(block, true, sweep);
        }
        // Only the outermost call checks for a win, after the whole cascade has run.
        if (sweep == 0 && CheckWin())
        {
            Win();
        }
        return true;
    }

    /// <summary>
    /// Cycles an unflipped block from null to false to true and back to null; only entering or
    /// leaving true changes CurrentMineCount.
    /// </summary>
    public bool SwitchFlag(Block block)
    {
        if (block.IsFlipped)
        {
            LogFailed(nameof(SwitchFlag), block, "already flipped");
            return false;
        }

        if (block.IsFlagged == null)
            block.IsFlagged = false;
        else if (block.IsFlagged == true)
        {
            block.IsFlagged = null;
            CurrentMineCount++;
        }
        else
        {
            block.IsFlagged = true;
            CurrentMineCount--;
        }

        LogSuccess(nameof(SwitchFlag), block, "Flag = " + (block.IsFlagged?.ToString() ?? "?"));
        return true;
    }

    //Automatically open neighboring mineless blocks
    public bool Sweep(Block block, bool auto = false, int sweep = 0)
    {
        //A Block that has not been flipped cannot be swept
        if (block.IsFlipped == false)
        {
            LogFailed(nameof(Sweep), block, "not flipped");
            return false;
        }

        var neighbors = GetNeighbors(block.Index);

        //If there are fewer flags than the number in the block, fail
        if (block.Number > neighbors.Count(b => b.IsFlagged == true))
        {
            LogFailed(nameof(Sweep), block, "need flags");
            return false;
        }

        //Get unflipped and unflagged blocks from neighboring blocks
        neighbors = neighbors.Where(b => b.IsFlipped == false && b.IsFlagged != true).ToArray();

        //If there is nothing to flip, the sweep fails
        if (neighbors.Length == 0)
        {
            LogFailed(nameof(Sweep), block, "nothing to sweep");
            return false;
        }

        // Each neighbour is flipped one level deeper; a mine among them triggers Doom.
        foreach (var b in neighbors)
            Flip(b, sweep + 1);

        if (!auto)
            LogSuccess(nameof(Sweep), block);

        // Doom sets IsDoomed on every block, this one included, so this shows whether the sweep
        // hit a mine.
        if (sweep == 0 && block.IsDoomed)
            LogEnd("Doomed.");
        else if (CheckWin())
            Win();

        return true;
    }

    /// <summary>
    /// Every log call goes through the optional logger, so it does nothing when logging is off;
    /// entries carry the stopwatch time.
    /// </summary>
    private void Log(string action, string message)
        =>
        _logger?.Log(SW.Elapsed, action, message);

    private void LogEnd(string message)
        =>
        _logger?.Close(SW.Elapsed, message);

    private void LogSuccess(string action, Block block, string? data = null)
    {
        if (data == null)
            Log(action, $"{block.Index} success.");
        else
            Log(action, $"{block.Index} success, {data}.");
    }

    private void LogFailed(string action, Block block, string reason)
        =>
        Log(action, $"{block.Index} failed, {reason}.");

    private void Win()
    {
        // Win and Doom can both be reached from nested calls; this guard makes whichever comes
        // first final.
        if (!IsRunning)
            return;
        IsRunning = false;
        State = MineSweeperState.Win;
        SW.Stop();

        LogEnd("Win.");

        // Remaining unflagged mines are flagged so the finished board shows every mine.
        foreach (var block in Blocks.Where(b => b.IsMine && b.IsFlagged != true))
            block.IsFlagged = true;
    }

    private void Doom()
    {
        if (!IsRunning)
            return;
        IsRunning = false;
        State = MineSweeperState.Doomed;
        SW.Stop();

        foreach (var block in Blocks)
            block.IsDoomed = true;
    }

    private Block[] GetNeighbors(uint index)
    {
        // Neighbour sets mirror CalculateBlocks: 3 at corners, 5 on edges, 8 inside.
        uint x = index % Width, y = index / Width, xlast = Width - 1u, xlast2 = Width - 2u, ylast = Height - 1u, ylast2 = Height - 2u;
        // Picks the top row, bottom row or middle by y, then the left column, right column or
        // middle by x. Index 10 on a 4 x 4 board gives x = 2 and y = 2, an interior cell with 8
        // neighbours.
        switch (y)
        {
            case 0:
                switch (x)
                {
                    case 0: return new Block[] { GetBlock(1, 0), GetBlock(0, 1), GetBlock(1, 1) };
                    case var n when n == xlast:
                        return new Block[] { GetBlock(xlast2, 0), GetBlock(xlast2, 1), GetBlock(xlast, 1) };
                    default: return new Block[] { GetBlock(x - 1, 0), GetBlock(x - 1, 1), GetBlock(x, 1), GetBlock(x + 1, 1), GetBlock(x + 1, 0) };
                }
            case var n when n == ylast:
                switch (x)
                {
                    case 0: return new Block[] { GetBlock(0, ylast2), GetBlock(1, ylast2), GetBlock(1, ylast) };
                    case var u when u == xlast:
                        return new Block[] { GetBlock(xlast2, ylast), GetBlock(xlast2, ylast2), GetBlock(xlast, ylast2) };
                    default: return new Block[] { GetBlock(x - 1, ylast), GetBlock(x - 1, ylast2), GetBlock(x, ylast2), GetBlock(x + 1, ylast2), GetBlock(x + 1, ylast) };
                }
            default:
                switch (x)
                {
                    case 0: return new Block[] { GetBlock(0, y - 1), GetBlock(1, y - 1), GetBlock(1, y), GetBlock(1, y + 1), GetBlock(0, y + 1) };
                    case var n when n == xlast:
                        return new Block[] { GetBlock(xlast, y - 1), GetBlock(xlast2, y - 1), GetBlock(xlast2, y), GetBlock(xlast2, y + 1), GetBlock(xlast, y + 1) };
                    default: return new Block[] { GetBlock(x - 1, y - 1), GetBlock(x, y - 1), GetBlock(x + 1, y - 1), GetBlock(x - 1, y), GetBlock(x + 1, y), GetBlock(x - 1, y + 1), GetBlock(x, y + 1), GetBlock(x + 1, y + 1) };
                }
        }
    }

    private Block GetBlock(uint x, uint y)
        =>
        Blocks[Width * y + x];

    /// <summary>
    /// A win needs every non-mine block flipped; flags are not required.
    /// </summary>
    private bool CheckWin()
        =>
        Blocks.Any(b => !b.IsFlipped && !b.IsMine) == false;
}
