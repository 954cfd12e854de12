/*
 * Enumerations for difficulty choice and for a game's lifecycle state.
 */
namespace JMine2;

public enum DifficultyMode
{
    Easy,
    Normal,
    Hard,
    Custom,
}


public enum MineSweeperState
{
    Unknown,
    Ready,
    Playing,
    Win,
    Doomed,
}
