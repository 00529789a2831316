using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Alpha;
using PriveLio;
using PriveLio.Promotion;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as the host does: the scenes of example/, the engine's frames and the player's
/// commands.
/// </summary>
static class Play
{
    static Play()
    {
        Scenes.Register();
    }

    public static Board Board { get { return Scenes.Board; } }

    /// <summary>
    /// A fresh install with this many plays behind it, launched anew: no ad manager or video is
    /// left from an earlier test. The Play scene starts and settles.
    /// </summary>
    public static void Start(int plays, string save = null)
    {
        typeof(Context).GetField("adManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ((IDictionary)typeof(Video).GetField("videoInstance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        PlayerPrefs.DeleteAll();
        Statistics.TotalPlayCount = plays;
        if(save != null)
        {
            PlayerPrefs.SetString("BOARD_DATA", save);
        }
        Engine.LoadScene("Play");
        Settle();
    }

    /// <summary>
    /// Starts from a saved board of B0 and C0 in a checkerboard, with tiles placed as "x,y=A3" or
    /// "x,y=E0+2".
    /// </summary>
    public static void Restore(int items, int merges, string placed = "")
    {
        var cells = Enumerable.Range(0, 25).Select(i => (i % 5 + i / 5) % 2 == 0 ? "B0" : "C0").ToArray();
        foreach(var tile in placed.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            cells[tile[0] - '0' + 5 * (tile[2] - '0')] = tile.Substring(4);
        }
        var data = string.Join("|", cells.Select(c => (1 + "ABCDEF".IndexOf(c[0])) + "," + c.Substring(1).Replace('+', ',') + (c.Contains('+') ? "" : ",0")));
        Start(5, APCryptography.Encrypt(data + "|" + items + "," + merges + ",1,1"));
    }

    public static void Settle()
    {
        for(var i = 0; i < 600 && Board.State != Board.STATE.STABLE && Board.State != Board.STATE.GAMEOVER; i++)
        {
            Engine.Step();
        }
    }

    /// <summary>
    /// Gives the commands as the player types them and returns what the game logged meanwhile.
    /// </summary>
    public static string Do(params string[] commands)
    {
        return Log(() =>
        {
            foreach(var command in commands)
            {
                Assert.Null(Program.Execute(command));
            }
        });
    }

    /// <summary>
    /// Runs the action and returns what the game logged; with until, then steps frames in real time
    /// until that text is logged, for work done off the main thread.
    /// </summary>
    public static string Log(Action action, string until = null)
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
            for(var i = 0; until != null && i < 1500 && !log.ToString().Contains(until); i++)
            {
                Engine.Step();
                System.Threading.Thread.Sleep(10);
            }
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    /// <summary>
    /// The board's tiles from the base row up, as "A3 B0 ..."
    /// </summary>
    public static string Grid()
    {
        return string.Join(" ", Enumerable.Range(0, 25).Select(i => Board[i % 5, i / 5]).Select(c => c.CurrentTile == null ? "." : c.Type.ToString() + c.Level));
    }

    public static Scenes.Popup Popup(string name)
    {
        return Scenes.Popups.First(p => p.Root.name == name);
    }
}
