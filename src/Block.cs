using System.Windows;

namespace JMine2;

/// <summary>
/// One cell of the board. Number counts the neighbouring mines, or is -1 for a mine.
/// </summary>
public class Block : DependencyObject
{
    public static readonly DependencyProperty IsFlippedProperty = DependencyProperty.Register(
        nameof(IsFlipped), typeof(bool), typeof(Block), new PropertyMetadata());
    public bool IsFlipped
    {
        get => (bool)GetValue(IsFlippedProperty);
        set => SetValue(IsFlippedProperty, value);
    }

    /// <summary>
    /// false: nothing, true: flag, null: question mark. Starts at false, where SwitchFlag's cycle
    /// begins.
    /// </summary>
    public static readonly DependencyProperty IsFlaggedProperty = DependencyProperty.Register(
        nameof(IsFlagged), typeof(bool?), typeof(Block), new PropertyMetadata(false));
    public bool? IsFlagged
    {
        get => (bool?)GetValue(IsFlaggedProperty);
        set => SetValue(IsFlaggedProperty, value);
    }

    public static readonly DependencyProperty IsDoomedProperty = DependencyProperty.Register(
        nameof(IsDoomed), typeof(bool), typeof(Block), new PropertyMetadata());
    public bool IsDoomed
    {
        get => (bool)GetValue(IsDoomedProperty);
        set => SetValue(IsDoomedProperty, value);
    }

    public uint Index { get; }
    public sbyte Number { get; }
    public bool IsMine => Number == -1;

    public Block(uint index, sbyte number)
    {
        Index = index;
        Number = number;
    }
}
