/*
 * Runs the game from the console. Main registers the scene builders, loads the Loading scene, runs
 * the engine for 6 seconds and prints the screen and the usage. It then feeds each input line to
 * Execute until input ends, the line is "quit" or the engine asks to quit. Execute turns one
 * command into taps, keys or button clicks and then runs the engine on. Describe draws the board
 * and the open popups from the static references that Scenes.BuildPlay fills in. Until that has
 * run, Describe prints "Loading...".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The host: loads the Loading scene, runs frames, reads the player's commands one a line and
/// prints the screen after each.
/// </summary>
public static class Program
{
    /// <summary>
    /// Execute also returns this text for any line it cannot parse, so a bad command reprints the
    /// help.
    /// </summary>
    const string usage = "commands: tap X Y | ctrl-tap X Y | key Escape|Alpha1|Alpha2 | press BUTTON | wait SECONDS | quit";

    public static void Main()
    {
        Scenes.Register();
        Engine.LoadScene("Loading");
        Engine.Run(6f);
        Console.WriteLine(Describe());
        Console.WriteLine(usage);

        string line;
        // QuitRequested is tested before reading, so a quit asked for by the game ends the loop
        // without waiting for another line. A null line means input has ended.
        while(!Engine.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            var error = Execute(line);
            // A null result means the command ran, so the new screen is printed. Otherwise only
            // the error is shown.
            Console.WriteLine(error ?? Describe());
        }
    }

    /// <summary>
    /// Gives one command as a player would, then runs its frames; returns an error text or null.
    /// </summary>
    public static string Execute(string line)
    {
        // RemoveEmptyEntries lets words be separated by several spaces. A blank line gives the
        // empty command, which falls through to the usage text.
        var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var command = words.Length > 0 ? words[0] : string.Empty;
        int x = 0, y = 0;
        // Every command except wait runs 3 seconds of frames afterwards. Wait replaces this with
        // its own argument.
        float seconds = 3f;
        KeyCode key;
        // Coordinates are parsed only when there are exactly three words, so "tap 2" falls through
        // to the usage text.
        if((command == "tap" || command == "ctrl-tap") && words.Length == 3 && int.TryParse(words[1], out x) && int.TryParse(words[2], out y))
        {
            var cell = Scenes.Board[x, y];
            // A null cell is reported before any input is sent, so no key is left held.
            if(cell == null)
            {
                return "no cell at " + x + " " + y;
            }
            if(command == "ctrl-tap")
            {
                // Control is held across the click and the one Step after it, so the frame that
                // handles the click sees it down. It is released for a plain tap too, where it was
                // never held.
                Engine.Hold(KeyCode.LeftControl);
            }
            Engine.Click(cell.transform.position);
            Engine.Step();
            Engine.Release(KeyCode.LeftControl);
        }
        else if(command == "key" && words.Length == 2 && Enum.TryParse(words[1], true, out key))
        {
            Engine.Press(key);
        }
        else if(command == "press" && words.Length == 2)
        {
            // Only interactable buttons on popups that are showing count. Popups are searched in
            // their creation order, so "press yes" with the confirm and exit popups both open
            // clicks the confirm one.
            var button = Scenes.Popups.Where(p => p.Root.activeSelf).SelectMany(p => p.Buttons).Where(b => b.Key == words[1] && b.Value.interactable).Select(b => b.Value).FirstOrDefault();
            // The buildings button belongs to no popup's Buttons, so it is taken directly. Its
            // interactable state is not checked.
            if(words[1] == "buildings")
            {
                button = Scenes.Buildings;
            }
            if(button == null)
            {
                return "no usable button " + words[1];
            }
            button.onClick.Invoke();
        }
        else if(command != "wait" || words.Length != 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
        {
            return usage;
        }
        // Every accepted command ends here; a tap has already stepped one frame before this.
        Engine.Run(seconds);
        return null;
    }

    /// <summary>
    /// The screen as text: the board from the top row down, the open popups and the help text.
    /// </summary>
    public static string Describe()
    {
        var board = Scenes.Board;
        var screen = new StringBuilder();
        // Board stays null until the Play scene has been built.
        if(board == null)
        {
            return "Loading...";
        }
        screen.AppendFormat("Board {0}  score {1}  items {2}  merges {3}\n", board.State, board.Score, board.ItemCount, board.MergeCount);
        // Rows are printed from the top down, so row 0 comes last, just above the column numbers.
        for(var y = board.BoardSize.Height - 1; y >= 0; y--)
        {
            var row = new StringBuilder(y + " |");
            var joins = new StringBuilder("  |");
            for(var x = 0; x < board.BoardSize.Width; x++)
            {
                var cell = board[x, y];
                var tile = cell.CurrentTile;
                // An empty cell shows "."; a type E tile with extra level 2 shows "E+2"; any other
                // tile shows its type followed by its level.
                var name = tile == null ? "." : cell.Type + (cell.Type == Tile.TYPE.E ? "+" + cell.ExtraLevel : cell.Level.ToString());
                // Only one mark fits, in this order: focus, then a tile sorted above the active
                // curtain, then the glow.
                var mark = cell.Focus ? "!" : tile != null && Scenes.Curtain.gameObject.activeSelf && tile.SortingOrder > Scenes.Curtain.sortingOrder ? "#" : cell.Highlighted ? "*" : " ";
                // Each cell takes 7 characters: a 5-wide name, the mark and the join to its right.
                // Joins[1] draws "-".
                row.Append(name.PadLeft(5) + mark + (tile != null && tile.Joins[1] ? "-" : " "));
                // The "|" for Joins[3] is padded to 5 so that it sits under the cell's name on the
                // spacer line below the row.
                joins.Append((tile != null && y > 0 && tile.Joins[3] ? "|" : " ").PadLeft(5) + "  ");
            }
            screen.AppendLine(row.ToString());
            // The bottom row gets no spacer line, since nothing lies below it.
            if(y > 0)
            {
                screen.AppendLine(joins.ToString());
            }
        }
        // The three spaces match the "y |" row prefix, and each index uses the same 7-character
        // width as the cells.
        screen.AppendLine("   " + string.Concat(Enumerable.Range(0, board.BoardSize.Width).Select(x => x.ToString().PadLeft(5) + "  ")));
        screen.AppendLine("(marks: - | joined, * glowing, ! focused, # shown by the tutorial)");
        if(Scenes.TutorialMessage.gameObject.activeSelf)
        {
            screen.AppendLine("Tutorial: " + Scenes.TutorialMessage.text.Replace("\n", " "));
        }
        foreach(var popup in Scenes.Popups.Where(p => p.Root.activeSelf))
        {
            screen.Append("Popup " + popup.Root.name + ": " + popup.Text.text);
            foreach(var button in popup.Buttons.Where(b => b.Value.interactable))
            {
                screen.Append("  [" + button.Key + "]");
            }
            // Only the buildings popup has Entries; the ones shown active are listed by name.
            if(popup.Entries != null)
            {
                screen.Append("  collected:" + string.Concat(popup.Entries.Where(e => e.activeSelf).Select(e => " " + e.name)));
            }
            screen.AppendLine();
        }
        if(Scenes.Help.gameObject.activeSelf)
        {
            screen.AppendLine("Help: " + Scenes.HelpText.text.Replace("\n", " "));
        }
        return screen.ToString();
    }
}
