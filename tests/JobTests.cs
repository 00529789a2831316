/*
 * Plays whole features of the game through the Play helpers. Each test sets up an install, usually
 * with Play.Start or with Play.Restore and an encoded board, then drives it with typed commands,
 * clicks or engine frames. It then checks the board, PlayerPrefs and the lines the game wrote to
 * the console. The tests share static state such as PlayerPrefs, Statistics and Scenes, so most
 * begin by resetting it, and Play turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Loader;
using Alpha;
using GoogleMobileAds.Api.Mediation.Vungle;
using PriveLio;
using PriveLio.Promotion;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a job of the game, played through the host's scenes and commands.
/// </summary>
public class JobTests
{
    [Fact]
    public void Loading_HandsOverToPlayAfterThreeSeconds()
    {
        // This clears every saved key and records one earlier play, so the launch finds no saved
        // board and is not the zero-play tutorial case.
        PlayerPrefs.DeleteAll();
        Statistics.TotalPlayCount = 1;
        Engine.LoadScene("Loading");
        var before = Scenes.Board;

        // 2.9 s is just under three seconds, so the board must still be the old one. The 0.3 s
        // that follows brings the total to 3.2 s, past the handover.
        var log = Play.Log(() => Engine.Run(2.9f));
        Assert.Same(before, Scenes.Board);
        Assert.Contains("spinner: started", log);

        Engine.Run(0.3f);
        Assert.NotSame(before, Scenes.Board);
        // Settle steps at most 600 frames, until the new board is stable or over.
        Play.Settle();
        Assert.Equal(Board.STATE.STABLE, Play.Board.State);
    }

    [Fact]
    public void NewGame_FillsTheBoardFromTheNextEasySeed()
    {
        // One earlier play plus this launch makes the total read 2. The board then takes
        // EasySeeds[1] and two items.
        Play.Start(1);

        Assert.Equal(2, Statistics.TotalPlayCount);
        Assert.Equal(GameData.EasySeeds[1], Play.Board.StartSeed);
        Assert.Equal(2, Play.Board.ItemCount);
        Assert.Equal(GameData.StartMessage, Scenes.HelpText.text);
        // Grid reads the cells row by row from the base row up, so the pattern covers all 25 cells
        // as one letter and one digit each.
        var grid = Play.Grid();
        // The first section's tables: three colours, levels 0 to 3.
        Assert.Matches("^([ABC][0-3] ){24}[ABC][0-3]$", grid);

        // A second fresh start with the same play count must give the same grid, because the same
        // seed gives the same fill.
        Play.Start(1);
        Assert.Equal(grid, Play.Grid());
    }

    [Fact]
    public void Merge_RaisesTheTappedCellByTheGroupAndRefills()
    {
        // Restore fills the other cells with a B0/C0 checkerboard, so the only group is A1 at 0,0,
        // A0 at 1,0 and A2 at 0,1. The save holds one item and no merges.
        Play.Restore(1, 0, "0,0=A1 1,0=A0 0,1=A2");

        var log = Play.Do("tap 1 0");

        // The highest tile moves to the tapped cell and gains Level + 1 of each other tile.
        Assert.Equal(Tile.TYPE.A, Play.Board[1, 0].Type);
        // Worked: A2 is the highest, A1 adds 2 and A0 adds 1, so the tapped cell 1,0 gets 2 + 2 +
        // 1 = 5.
        Assert.Equal(5, Play.Board[1, 0].Level);
        Assert.Contains("sound: merge", log);
        Assert.Contains("sound: upgrade_2", log);
        Assert.DoesNotContain("sound: upgrade_3", log);
        Assert.Equal(1, Play.Board.MergeCount);
        // No "." in the grid means every emptied cell was refilled after the merge.
        Assert.DoesNotContain(".", Play.Grid());
        Assert.Equal(Board.STATE.STABLE, Play.Board.State);
    }

    [Fact]
    public void TopBuilding_KeepsTheLevelsPastTheLastBuilding()
    {
        // A8 and A3 would give 8 + 4 = 12, so the cell is highlighted before any tap.
        Play.Restore(1, 0, "0,0=A8 1,0=A3");
        Assert.True(Play.Board[0, 0].Highlighted);

        Play.Do("tap 0 0", "wait 4");

        var cell = Play.Board[0, 0];
        Assert.Equal(Tile.TYPE.E, cell.Type);
        // Level 12 is three past index 9. The three extra levels stay on the tile, and the
        // expected score adds three ExtraLevelPoint to Buildings[9].point.
        Assert.Equal(3, cell.ExtraLevel);
        Assert.Equal(GameData.Buildings[9].point + 3 * GameData.ExtraLevelPoint, cell.Score);
        Assert.Equal(GameData.MadeLv10Message, Scenes.HelpText.text);
    }

    [Fact]
    public void Landmark_ConfirmedLinkedTopBuildingsBecomeOne()
    {
        // No items are saved. Three adjacent E0 tiles in the base row form the linked group.
        Play.Restore(0, 0, "0,0=E0 1,0=E0 2,0=E0");
        Assert.True(Play.Board.HasLinkedBuildingE);

        Play.Do("tap 1 0");
        Assert.Equal(GameData.LandmarkableMessage, Play.Popup("ConfirmPopup").Text.text);
        Assert.True(Play.Board[1, 0].Focus);
        // Answering no must leave the board stable and the E tile unchanged, so the landmark forms
        // only after a yes.
        Play.Do("press no");
        Assert.Equal(Board.STATE.STABLE, Play.Board.State);
        Assert.Equal(Tile.TYPE.E, Play.Board[1, 0].Type);

        var log = Play.Do("tap 1 0", "press yes", "wait 2");

        // Three E tiles make the second landmark and its items.
        Assert.Equal(Tile.TYPE.F, Play.Board[1, 0].Type);
        Assert.Equal(1, Play.Board[1, 0].Level);
        // The save held zero items, so the count is exactly the landmark's item value.
        Assert.Equal(GameData.Landmarks[1].item, Play.Board.ItemCount);
        Assert.Contains("sound: fireworks", log);
        // After the landmark the spawn tables are the last section, and no linked E group is left.
        Assert.Same(GameData.Probabilities.Last(), Play.Board.CurrentProbability);
        Assert.False(Play.Board.HasLinkedBuildingE);
    }

    [Fact]
    public void Destroy_UsesAnItemOrOffersAVideoForOne()
    {
        // The D0 at 2,2 is a lone tile among checkerboard neighbours. The A0 pair at 3,4 and 4,4
        // keeps one group on the board, so spending the only item does not end the game.
        Play.Restore(1, 0, "2,2=D0 3,4=A0 4,4=A0");

        Play.Do("tap 2 2");
        Assert.Equal(GameData.DestroyMessage, Play.Popup("ConfirmPopup").Text.text);
        Play.Do("press yes");

        // The column falls by one: the destroyed D0 is gone.
        Assert.Equal(0, Play.Board.ItemCount);
        // Worked from the checkerboard: 2,3 held C0 and 2,4 held B0, so after the fall 2,2 reads C
        // and 2,3 reads B. The "0" is appended here, not read from the tiles.
        Assert.Equal("C0 B0", Play.Board[2, 2].Type + "0 " + Play.Board[2, 3].Type + "0");

        // With no items left, tapping the lone B0 at 0,0 opens the video offer instead of the
        // destroy confirm. Answering yes plays a rewarded ad and grants one item.
        Play.Do("tap 0 0");
        Assert.True(Play.Popup("InducePopup").Root.activeSelf);
        var log = Play.Do("press yes");
        Assert.Contains("RewardedAd", log);
        Assert.Equal(1, Play.Board.ItemCount);
    }

    [Fact]
    public void GameOver_OffersToContinueOrReportsAndStartsAnew()
    {
        Play.Start(1);

        // Alpha1 ends the game at once, and the saved board key is gone at game over.
        Play.Do("key Alpha1");
        Assert.Equal(Board.STATE.GAMEOVER, Play.Board.State);
        Assert.False(PlayerPrefs.HasKey("BOARD_DATA"));
        // The first continue of a launch plays a video.
        Assert.Matches("RewardedAd .* shown", Play.Do("press yes"));
        Assert.Equal(Board.STATE.STABLE, Play.Board.State);
        // Continuing leaves three items, one more than the two a new board starts with.
        Assert.Equal(3, Play.Board.ItemCount);

        Play.Do("key Alpha1");
        // The score is read before answering no, because declining goes on to a new board.
        var score = Play.Board.Score;
        var log = Play.Do("press no", "wait 3");
        Assert.Contains("social: score " + score + " to leaderboard_score", log);
        // Declining counts a third play, and the new board starts with two items again.
        Assert.Equal(3, Statistics.TotalPlayCount);
        Assert.Equal(Board.STATE.STABLE, Play.Board.State);
        Assert.Equal(2, Play.Board.ItemCount);
    }

    [Fact]
    public void SaveAndRestore_BringsBackTheSameBoard()
    {
        // Two items and a single A1 pair; one tap merges them, so the save holds one merge.
        Play.Restore(2, 0, "0,0=A1 1,0=A1");
        Play.Do("tap 0 0");
        var grid = Play.Grid();
        var seed = Play.Board.Seed;
        var saved = PlayerPrefs.GetString("BOARD_DATA");
        // The saved string is encrypted, so the plain "|" separators that Restore writes never
        // show in it.
        Assert.DoesNotContain("|", saved);

        // Five plays and this save make the board load from it, so the grid, the counts and the
        // random seed must all match the board from before.
        Play.Start(5, saved);

        Assert.Equal(grid, Play.Grid());
        Assert.Equal(1, Play.Board.MergeCount);
        Assert.Equal(2, Play.Board.ItemCount);
        Assert.Equal(seed, Play.Board.Seed);
    }

    [Fact]
    public void Tutorial_TakesTouchesOnlyOnEachStepsPoints()
    {
        // Zero earlier plays put a new board into tutorial mode with three items.
        Play.Start(0);
        Assert.True(Play.Board.IsTutorialMode);
        Assert.Equal(3, Play.Board.ItemCount);
        var steps = new List<TutorialStep>();
        // This collects each step the board moves to, for comparison with the table after the
        // taps.
        Play.Board.onChangeTutorialStep += steps.Add;

        // The C group at 3,0 belongs to the last step.
        Play.Do("tap 3 0");
        Assert.Equal(0, Play.Board.MergeCount);
        // 2,1 is the first step's point, so this tap merges. The table writes line breaks as
        // backslash-n, and the shown text has real ones.
        Play.Do("tap 2 1");
        Assert.Equal(1, Play.Board.MergeCount);
        Assert.Equal(GameData.TutorialSteps[1].helpMessage.Replace("\\n", "\n"), Scenes.TutorialMessage.text);
        // A destroy at 4,0, confirmed, spends one of the three items.
        Play.Do("tap 4 0", "press yes");
        Assert.Equal(2, Play.Board.ItemCount);
        // A destroy moves the tutorial on as a merge does.
        Assert.Equal(GameData.TutorialSteps.Skip(1), steps);
        // This tap on the C group at 3,0 is the last step, and it ends the tutorial.
        Play.Do("tap 3 0");

        Assert.False(Play.Board.IsTutorialMode);
        Assert.False(Scenes.TutorialMessage.gameObject.activeSelf);
        Assert.Equal(GameData.TutorialEndMessage, Scenes.HelpText.text);
        // Finishing the tutorial leaves the play count at zero.
        Assert.Equal(0, Statistics.TotalPlayCount);
    }

    [Fact]
    public void Collection_RecordsTheGradesOnTheBoardAndShowsThem()
    {
        // A record saved before the later buildings were added is shorter than the grades. It loads
        // once a launch, so a new load of the game's code reads it, then records a newer building.
        PlayerPrefs.SetString("BUILDING_RECORD", APCryptography.Encrypt("1000"));
        // A collectible load context loads the game's assembly a second time. BuildingRecord's
        // statics in that copy have not loaded yet, so they read the short four-character record.
        var launched = new AssemblyLoadContext(null, true).LoadFromAssemblyPath(typeof(BuildingRecord).Assembly.Location).GetType("BuildingRecord");
        launched.GetMethod("UpdateBuilding").Invoke(null, new object[] { 8 });
        // The loaded records are padded to the number of grade sprites.
        Assert.Equal(GameData.GradeSprites.Count, ((IReadOnlyList<bool>)launched.GetProperty("Records").GetValue(null)).Count);

        // A board with an A8 on it marks grade 8, both in memory and as '1' at index 8 of the
        // decrypted saved string.
        Play.Restore(1, 0, "0,0=A8");

        Assert.True(BuildingRecord.Records[8]);
        Assert.Equal('1', APCryptography.Decrypt(PlayerPrefs.GetString("BUILDING_RECORD"))[8]);

        // The buildings popup pauses the board. Escape then closes only that popup, leaving the
        // exit popup shut and the board stable.
        Play.Do("press buildings");
        var popup = Play.Popup("BuildingPopup");
        Assert.True(popup.Root.activeSelf);
        Assert.True(popup.Entries[8].activeSelf);
        Assert.Equal(Board.STATE.PAUSE, Play.Board.State);

        Play.Do("key Escape");
        Assert.False(popup.Root.activeSelf);
        Assert.False(Play.Popup("ExitPopup").Root.activeSelf);
        Assert.Equal(Board.STATE.STABLE, Play.Board.State);
    }

    [Fact]
    public void Exit_AsksOnEscapeAndQuitsOnYes()
    {
        Play.Start(1);

        // Escape opens the exit popup and pauses the board. No resumes without a quit request,
        // while Escape and then yes sets QuitRequested.
        Play.Do("key Escape");
        Assert.True(Play.Popup("ExitPopup").Root.activeSelf);
        Assert.Equal(Board.STATE.PAUSE, Play.Board.State);
        Play.Do("press no");
        Assert.Equal(Board.STATE.STABLE, Play.Board.State);
        Assert.False(Engine.QuitRequested);

        Play.Do("key Escape", "press yes");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void HelpMessages_FadeInTurnAndDropRepeats()
    {
        Play.Start(1);
        // Twelve seconds let the start message finish, so the help box shows only the messages
        // that follow.
        Engine.Run(12f);

        Scenes.Help.ShowMessage("first");
        // The repeated "first" matches the one already pending and is dropped, so "second" comes
        // right after it.
        Scenes.Help.ShowMessage("first");
        Scenes.Help.ShowMessage("second");
        Engine.Run(0.25f);
        Assert.Equal("first", Scenes.HelpText.text);
        // A quarter second into the fade-in, alpha lies strictly between clear and opaque.
        Assert.InRange(Scenes.HelpText.color.a, 0.01f, 0.99f);

        Engine.Run(5f);
        Assert.Equal("second", Scenes.HelpText.text);
        // Asking for "second" again while it shows adds nothing, so 5.5 s later the box has
        // hidden.
        Scenes.Help.ShowMessage("second");
        Engine.Run(5.5f);
        Assert.False(Scenes.Help.gameObject.activeSelf);
    }

    [Fact]
    public void CityGrade_SetsOffFireworksAndTheBoardWaits()
    {
        // The save is one merge short of the first city grade, with a single A0 pair to merge.
        Play.Restore(1, GameData.CityGrades[0] - 1, "0,0=A0 1,0=A0");

        var log = Play.Log(() =>
        {
            // This clicks at the tile's world position and steps frame by frame until the merge
            // count reaches the grade, then waits 1.5 s.
            Engine.Click(Play.Board[0, 0].transform.position);
            while(Play.Board.MergeCount < GameData.CityGrades[0])
            {
                Engine.Step();
            }
            Engine.Run(1.5f);
        });

        // 1.5 s after the grade the board is still in MERGE while the small fireworks play; it
        // only settles afterwards.
        Assert.Equal(Board.STATE.MERGE, Play.Board.State);
        Assert.Contains("sound: fireworks_small", log);
        Play.Settle();
        Assert.Equal(Board.STATE.STABLE, Play.Board.State);
    }

    [Fact]
    public void Reminder_RegistersForTomorrowAtMostOnceInTwoDays()
    {
        PlayerPrefs.DeleteAll();
        var tomorrow = DateTime.Now.AddDays(1);

        // Register schedules tomorrow at 18 o'clock, without checking the minutes, and stores
        // tomorrow's date at midnight. A second call right away logs nothing.
        Assert.Contains("alarm: MergeCityAlarm at " + tomorrow.ToString("yyyy/MM/dd 18:"), Play.Log(MergeCityAlarm.Register));
        Assert.Equal(tomorrow.ToString("yyyy/MM/dd 00:00:00"), PlayerPrefs.GetString("LOCAL_NOTIFICATION"));
        Assert.Empty(Play.Log(MergeCityAlarm.Register));

        // A stamp 1.9 days old still blocks a new alarm, while one 2.1 days old lets it through.
        PlayerPrefs.SetString("LOCAL_NOTIFICATION", DateTime.Now.AddDays(-1.9).ToString("yyyy/MM/dd HH:mm:ss"));
        Assert.Empty(Play.Log(MergeCityAlarm.Register));
        PlayerPrefs.SetString("LOCAL_NOTIFICATION", DateTime.Now.AddDays(-2.1).ToString("yyyy/MM/dd HH:mm:ss"));
        Assert.Contains("alarm:", Play.Log(MergeCityAlarm.Register));

        // Unregister removes the stored stamp.
        Play.Log(MergeCityAlarm.Unregister);
        Assert.False(PlayerPrefs.HasKey("LOCAL_NOTIFICATION"));
    }

    [Fact]
    public void AdConfiguration_ReadsOrdersAndZonesAndRefreshesRemotely()
    {
        PlayerPrefs.DeleteAll();
        var config = Configuration.GetConfig();

        // With no prefs saved, the built-in config has one video order. An unknown network gives
        // null rather than an empty list.
        Assert.Single(config.GetOrdersByFilter(AdManagerV3.AdType.VIDEO));
        Assert.Equal("admob", config.GetOrdersByFilter(AdManagerV3.AdType.INTERSTITIAL, "admob")[0].adNetwork);
        Assert.Null(config.GetOrdersByFilter(AdManagerV3.AdType.VIDEO, "other"));
        // The gameover zone matches only when its condition is true, and continue matches when it
        // is false.
        Assert.Equal("gameover", config.GetZoneByCondition("gameover", true).Name);
        Assert.Null(config.GetZoneByCondition("gameover", false));
        Assert.True(config.IsMatchCondition("continue", false));
        // With no expiry date saved, the server config counts as out of date.
        Assert.False(config.IsServerConfigurationUpToDate);
        Assert.Contains("&platform=go&device=phone&av=3", Configuration.QUERY_PATH);
        Assert.StartsWith("https://", Configuration.QUERY_PATH);

        if(Application.internetReachability != NetworkReachability.NotReachable)
        {
            // The code's own address never resolves here: the error branch keeps no config.
            var log = Play.Log(config.LoadFromRemote, "AdManager.CoLoadFromRemote");
            Assert.Contains("[warning] AdManager.CoLoadFromRemote : NetworkReachable - true, error - ", log);
            Assert.False(PlayerPrefs.HasKey("BMAdconfig"));
        }
    }

    [Fact]
    public void RewardedVideo_ShowsRewardsAndLoadsAgain()
    {
        var ads = Context.AdManager;
        // Half a second gives the ad manager's video time to load.
        Engine.Run(0.5f);
        Assert.True(ads.IsPossibleToShowVideo());

        bool? first = null, second = null;
        var log = Play.Log(() =>
        {
            // The second request comes while the first video shows, so it is answered false.
            ads.ShowVideo("item", done => first = done);
            ads.ShowVideo("item", done => second = done);
            Engine.Run(0.1f);
        });

        Assert.True(first);
        Assert.Contains("firebase: CloseRewardVideoAds zone=item", log);
        Assert.Contains("rewarded=success", log);
        // While one shows there is none to show; the next one loads after it closes.
        Assert.False(second);
        // Once the first video closes, the next one has loaded.
        Assert.True(ads.IsPossibleToShowVideo());
    }

    [Fact]
    public void Interstitial_LoadsShowsAndCloses()
    {
        var interstitial = Interstitial.Create("admob", "interstitial-job", "p1");
        bool? loaded = null;
        var log = Play.Log(() =>
        {
            interstitial.Load(result => loaded = result);
            Engine.Run(0.1f);
        });
        Assert.True(loaded);
        Assert.Contains("impression_v3 loaded", log);

        string shownZone = null;
        bool? clicked = null;
        log = Play.Log(() =>
        {
            // The first callback fires when the ad shows. The second reports whether it was
            // clicked, here false.
            interstitial.Show("gameover", () => shownZone = "gameover", (click, adapter) => clicked = click);
            Engine.Run(0.1f);
        });
        Assert.Equal("gameover", shownZone);
        Assert.False(clicked);
        // After closing, the interstitial can load again.
        Assert.True(interstitial.IsLoadable);
        Assert.Contains("firebase: CloseInterstitialAds zone=gameover", log);
    }

    [Fact]
    public void SocialReports_WaitWhileSignedOutAndSyncAfterSignIn()
    {
        PlayerPrefs.DeleteAll();
        // While signed out, each report is kept under a sync_lb_ or sync_ac_ key instead of being
        // sent.
        Social.localUser.authenticated = false;
        SocialInfoReporter.ReportScore(1234, "leaderboard_score");
        SocialInfoReporter.ReportProgress(50f, "achievement_landmark");
        Assert.Equal("1234", PlayerPrefs.GetString("sync_lb_leaderboard_score"));

        PlayerPrefs.Save();
        Statistics.TotalPlayCount = 1;
        var log = Play.Log(() =>
        {
            // Loading the Play scene as a launch sends the kept reports through the stub, which
            // logs them, and removes their keys.
            Engine.LoadScene("Play");
            Play.Settle();
        });

        Assert.Contains("social: score 1234 to leaderboard_score", log);
        Assert.Contains("social: progress 50 to achievement_landmark", log);
        Assert.False(PlayerPrefs.HasKey("sync_lb_leaderboard_score"));
        Assert.False(PlayerPrefs.HasKey("sync_ac_achievement_landmark"));
    }

    [Fact]
    public void VungleExtras_NameTheirBuildersAndRideOnTheRequests()
    {
        // Each extras class names its Android builder class.
        Assert.EndsWith("VungleUnityInterstitialExtrasBuilder", new VungleInterstitialMediationExtras().AndroidMediationExtraBuilderClassName);
        Assert.EndsWith("VungleUnityRewardedVideoExtrasBuilder", new VungleRewardedVideoMediationExtras().AndroidMediationExtraBuilderClassName);

        // An adx interstitial loaded with no callback logs its request together with the
        // interstitial extras builder.
        var log = Play.Log(() => Interstitial.Create("adx", "interstitial-extras", null).Load(null));
        Assert.Contains("interstitial-extras requested, extras com.google.unity.mediation.vungle.VungleUnityInterstitialExtrasBuilder", log);
    }

    [Fact]
    public void DebugKeys_EndTheGameJumpTheMergeCountAndMakeATopBuilding()
    {
        Play.Start(1);

        // Alpha2 jumps the merge count to 699, which lands in the last spawn section.
        Play.Do("key Alpha2");
        Assert.Equal(699, Play.Board.MergeCount);
        Assert.Same(GameData.Probabilities.Last(), Play.Board.CurrentProbability);

        // A ctrl-tap at 0,0 turns that cell into a top building.
        Play.Do("ctrl-tap 0 0");
        Assert.Equal(Tile.TYPE.E, Play.Board[0, 0].Type);

        Play.Do("key Alpha1");
        Assert.Equal(Board.STATE.GAMEOVER, Play.Board.State);
    }
}
