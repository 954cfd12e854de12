namespace JMine2;

/// <summary>
/// Custom presumably uses user-chosen dimensions; this enum is not referenced in these files.
/// </summary>
public enum DifficultyMode
{
    Easy,
    Normal,
    Hard,
    Custom,
}


public enum MineSweeperState
{
    /// <summary>
    /// Default value before CreateMap sets Ready.
    /// </summary>
    Unknown,
    Ready,
    Playing,
    Win,
    Doomed,
}
