/*
 * Checks the rules the feature tests rest on: spawn sections, highlights, game over, groups,
 * drops, the random generator, grade lookup and save parsing. It also covers popup timing and ad
 * configuration, clicks, load failures and keys. Board cases are set up through Play.Restore's
 * checkerboard and checked directly or after timed engine frames. ScriptedInterstitial replaces
 * the ad network, so load and show results are fixed.
 */
using System;
using Alpha;
using PriveLio;
using PriveLio.Promotion;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
    [Fact]
    public void MergeCount_SelectsTheLastSectionAtOrBelowIt()
    {
        // 29 and 30 sit on either side of the first boundary and 120 is past the second, so the
        // expected section indexes are 0, 1 and 2.
        foreach(var merges in new[] { 29, 30, 120 })
        {
            Play.Restore(1, merges, "0,0=A0 1,0=A0");
            var expected = merges < 30 ? 0 : merges < 100 ? 1 : 2;
            Assert.Same(GameData.Probabilities[expected], Play.Board.CurrentProbability);
        }
    }

    [Fact]
    public void Highlight_NeedsTheGroupsLevelsToReachTheLastBuilding()
    {
        // A4 and A3 give 4 + 4 = 8, short of a highlight. Two A4 give 4 + 5 = 9, which highlights
        // the board and the group's cells but not the lone tile at 2,0.
        Play.Restore(1, 0, "0,0=A4 1,0=A3");
        Assert.False(Play.Board.Highlighted);

        Play.Restore(1, 0, "0,0=A4 1,0=A4");
        Assert.True(Play.Board.Highlighted);
        Assert.True(Play.Board[1, 0].Highlighted);
        Assert.False(Play.Board[2, 0].Highlighted);
        Assert.Equal(GameData.MergeLv10Message.Replace("\\n", "\n"), Scenes.HelpText.text);
    }

    [Fact]
    public void GameOver_OnlyWithNoGroupAndNoItem()
    {
        // With no tiles placed, the checkerboard has no two like neighbours and so no group. No
        // items means game over, while one item keeps the board stable with zero links and the
        // crisis message.
        Play.Restore(0, 0);
        Assert.Equal(Board.STATE.GAMEOVER, Play.Board.State);

        Play.Restore(1, 0);
        Assert.Equal(Board.STATE.STABLE, Play.Board.State);
        Assert.Equal(0, Play.Board.LinkCount);
        Assert.Equal(GameData.CrisisMessage.Replace("\\n", "\n"), Scenes.HelpText.text);
    }

    [Fact]
    public void GetLink_GivesTheCellFirstAndNullForALoneTileALandmarkOrNothing()
    {
        Play.Restore(1, 0, "0,0=F0 1,0=F0 3,3=A0 4,3=A0 4,4=A0");

        // The asked cell 4,3 comes first, followed by the rest of the A0 group.
        Assert.Equal(new[] { new Point(4, 3), new Point(3, 3), new Point(4, 4) }, Play.Board[4, 3].GetLink().ConvertAll(c => c.Coordinate));
        // The F0 pair at 0,0 is linked yet gives null, as does the lone B0 at 2,2.
        Assert.Null(Play.Board[0, 0].GetLink());
        Assert.Null(Play.Board[2, 2].GetLink());
        // Clear empties the cell, and an empty cell gives null.
        Play.Board[3, 3].Clear();
        Assert.Null(Play.Board[3, 3].GetLink());
    }

    [Fact]
    public void Drop_PullsTilesDownAndQueuesNewOnesAboveTheTop()
    {
        Play.Restore(2, 0, "2,2=D0 2,3=D1 2,4=A2 3,4=A0");

        Play.Board.DestroyCell(Play.Board[2, 2]);
        Play.Board.DestroyCell(Play.Board[2, 3]);
        Engine.Run(0.5f);

        // The A2 falls two rows, and both new tiles start two rows above their cells.
        var fallen = Play.Board[2, 2].CurrentTile;
        Assert.Equal("A2", fallen.Type.ToString() + fallen.Level);
        // Local y is measured from the tile's own cell, one unit per row. A value of 1.8 to 2
        // means the two-row fall has barely begun, and settled tiles sit at 0.
        Assert.InRange(fallen.LocalPosition.y, 1.8f, 2f);
        Assert.InRange(Play.Board[2, 3].CurrentTile.LocalPosition.y, 1.8f, 2f);
        Assert.InRange(Play.Board[2, 4].CurrentTile.LocalPosition.y, 1.8f, 2f);
        Play.Settle();
        Assert.Equal(0f, Play.Board[2, 4].CurrentTile.LocalPosition.y);
    }

    [Fact]
    public void Random_FollowsTheCRuntimesRandAndResumesFromASavedSeed()
    {
        var random = new MSRandom(1);
        // Next(32768) spans rand's full 0..32767 range, so the first three values must equal the C
        // runtime's sequence for seed 1.
        Assert.Equal(new[] { 41, 18467, 6334 }, new[] { random.Next(32768), random.Next(32768), random.Next(32768) });
        // Copying Seed into another generator makes it give the same next value.
        var resumed = new MSRandom(0) { Seed = random.Seed };
        Assert.Equal(random.Next(100), resumed.Next(100));
    }

    [Fact]
    public void GradeByIndex_FallsBackToTheLastBuilding()
    {
        Assert.Equal(3, GameData.GetGradeByIndex(3));
        // 42 is past the table, so the last building's index comes back.
        Assert.Equal(GameData.Buildings.Count - 1, GameData.GetGradeByIndex(42));
    }

    [Fact]
    public void Deserialize_ThrowsOnAWrongOrShortSave()
    {
        Play.Start(1);

        Assert.ThrowsAny<Exception>(() => Play.Board.Deserialize("not a save"));
        // Restore writes 25 cells and a counts field. This save has one cell and a short second
        // field, and it must throw.
        Assert.ThrowsAny<Exception>(() => Play.Board.Deserialize(APCryptography.Encrypt("1,0,0|2,0,1,1")));
    }

    [Fact]
    public void ConfirmPopup_IgnoresEscapeWhileItSlidesAndReopensWhileItCloses()
    {
        Play.Restore(1, 0, "2,2=D0 3,4=A0 4,4=A0");
        var popup = Play.Popup("ConfirmPopup").Root;

        // The Escape comes a single frame after the click, while the popup still slides in, so it
        // is ignored.
        Engine.Click(Play.Board[2, 2].transform.position);
        Engine.Step();
        Engine.Press(KeyCode.Escape);
        Engine.Run(0.1f);
        Assert.True(popup.activeSelf);

        // By 0.6 s in all, the popup has settled and Escape answers no. A second later it has
        // hidden, with the item unused and the cell unfocused.
        Engine.Run(0.5f);
        Engine.Press(KeyCode.Escape);
        Engine.Run(1f);
        Assert.False(popup.activeSelf);
        Assert.Equal(Board.STATE.STABLE, Play.Board.State);
        Assert.Equal(1, Play.Board.ItemCount);
        Assert.False(Play.Board[2, 2].Focus);

        // A tap while it slides down after "no" opens it again, and its yes is its own.
        Engine.Click(Play.Board[2, 2].transform.position);
        Engine.Run(0.6f);
        // Escape starts the popup sliding down. 0.2 s later a tap on 0,0 opens it again, and the
        // yes that follows spends the one item.
        Engine.Press(KeyCode.Escape);
        Engine.Run(0.2f);
        Engine.Click(Play.Board[0, 0].transform.position);
        Engine.Run(1f);
        Assert.True(popup.activeSelf);
        Play.Do("press yes");
        Assert.Equal(0, Play.Board.ItemCount);
        Assert.Equal(Board.STATE.STABLE, Play.Board.State);
    }

    [Fact]
    public void Configuration_RejectsAMissingOrderAndCachesForAnHourOnly()
    {
        // A new Configuration with no orders is invalid.
        Assert.False(new Configuration().IsValidConfiguration());
        var config = Configuration.GetConfig();

        // An expiry an hour ahead counts as up to date unless IsDummyAD is set. A past or
        // unparseable expiry does not.
        PlayerPrefs.SetString("BMAdconfExpireDate", DateTime.Now.AddHours(1).ToString());
        Assert.True(config.IsServerConfigurationUpToDate);
        Profile.IsDummyAD = true;
        Assert.False(config.IsServerConfigurationUpToDate);
        Profile.IsDummyAD = false;
        PlayerPrefs.SetString("BMAdconfExpireDate", DateTime.Now.AddMinutes(-1).ToString());
        Assert.False(config.IsServerConfigurationUpToDate);
        PlayerPrefs.SetString("BMAdconfExpireDate", "not a date");
        Assert.False(config.IsServerConfigurationUpToDate);
    }

    /// <summary>
    /// Stands in for a network. Loading reports result at once, and showing reports a show and then
    /// a clicked close from "network".
    /// </summary>
    class ScriptedInterstitial : Interstitial
    {
        public string result = "success";

        protected override void _Init()
        {
        }

        protected override void _Load(Action<string> onLoaded)
        {
            onLoaded(result);
        }

        protected override void _Show(Action<string> onShown, Action<bool, string> onClosed)
        {
            onShown("network");
            onClosed(true, "network");
        }
    }

    [Fact]
    public void Ads_CountClicksBlockLoadsAfterAFailureAndRefuseARepeatedVideoKey()
    {
        PlayerPrefs.DeleteAll();
        var interstitial = new ScriptedInterstitial();
        var log = string.Empty;
        // Five loads and shows, each closing with a click, bring the saved click count to 5 and
        // fire adclick_5.
        for(var i = 0; i < 5; i++)
        {
            interstitial.Load(null);
            log += Play.Log(() => interstitial.Show("gameover", null, null));
        }
        Assert.Equal(5, PlayerPrefs.GetInt("clickcount"));
        Assert.Contains("appsflyer: af_ad_clicked af_ad_type=intersitial af_ad_network=network", log);
        Assert.Contains("firebase: adclick_5", log);

        var failing = new ScriptedInterstitial { result = "no fill" };
        // Any result other than "success" marks the ad failed. Loading stays blocked after 29 s
        // but is open again after 30.1 s.
        failing.Load(null);
        Assert.True(failing.IsFailed);
        Engine.Run(29f);
        Assert.False(failing.IsLoadable);
        Engine.Run(1.1f);
        Assert.True(failing.IsLoadable);

        // A second Video created under the same key throws ArgumentException.
        Video.Create("admob", "video-repeated", null);
        Assert.Throws<ArgumentException>(() => Video.Create("admob", "video-repeated", null));
    }
}
