/*
 * Code-behind for the game window. It binds the window to one MineSweeper and starts a game from
 * the width, height, mines and log fields. After each new game or restart it rebuilds the grid of
 * buttons, and each button holds its Block as DataContext so that mouse clicks reach the game.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JMine2;

public partial class MainWindow : Window
{
    private readonly MineSweeper GAME = new();

    public MainWindow()
    {
        InitializeComponent();
        DataContext = GAME;
        // The window opens with a game already made from the fields' initial text.
        New_Click(this, new RoutedEventArgs());
    }

    private void New_Click(object sender, RoutedEventArgs e)
    {
        GAME.CreateMap(Parse(WidthBox), Parse(HeightBox), Parse(MinesBox), LogBox.IsChecked == true);
        BuildBoard();
    }

    private void Restart_Click(object sender, RoutedEventArgs e)
    {
        GAME.CreateMap();
        BuildBoard();
    }

    /// <summary>
    /// A field that does not parse counts as 0, which CreateMap raises to its own minimum.
    /// </summary>
    private static uint Parse(TextBox box)
        =>
        uint.TryParse(box.Text, out var value) ? value : 0;

    private void BuildBoard()
    {
        // Old buttons are dropped so the grid holds only cells for the current Blocks.
        Board.Children.Clear();
        Board.Columns = (int)GAME.Width;
        var style = (Style)FindResource("Cell");
        foreach (var block in GAME.Blocks)
        {
            var cell = new Button { DataContext = block, Style = style };
            cell.PreviewMouseUp += Cell_MouseUp;
            Board.Children.Add(cell);
        }
    }

    private void Cell_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (!GAME.IsRunning)
            return;
        var block = (Block)((Button)sender).DataContext;
        // Left flips, right cycles the flag and middle sweeps; the bool results are discarded.
        _ = e.ChangedButton switch
        {
            MouseButton.Left => GAME.Flip(block),
            MouseButton.Right => GAME.SwitchFlag(block),
            MouseButton.Middle => GAME.Sweep(block),
            _ => false,
        };
    }
}
