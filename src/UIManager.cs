/*
 * Runs the Play scene. Start creates a 5 by 5 board, hooks handlers to its events, then does one
 * of three things: restores the game saved under saveKey, runs the tutorial on the first play, or
 * opens a new game. Whenever the board settles, the game is saved, the building record is updated
 * and a help message is picked. At game over the save is cleared and a continue is offered for one
 * item. A tap on a single cell spends an item to destroy it or offers a video for one; a tap on a
 * linked E asks before merging.
 */
using System;
using UnityEngine;
using Alpha;
using PriveLio;

/// <summary>
/// The Play scene's controller: joins the board to the popups, the help message, the building
/// record, the saved game, the daily reminder, the ads and the social reports.
/// </summary>
public class UIManager : MonoBehaviour
{
    private const string saveKey = "BOARD_DATA";

    /// <summary>
    /// Height of the banner below the game; the game shows none.
    /// </summary>
    public static float BannerHeight { get { return 0f; } }

    #region Fields

    [SerializeField]
    private Board board;
    [SerializeField]
    private RectTransform boardPanel;
    [SerializeField]
    private Vector2 boardArea = new Vector2(5f, 5f);
    [SerializeField]
    private ConfirmPopup confirmPopup;
    [SerializeField]
    private ContinuePopup continuePopup;
    [SerializeField]
    private ExitPopup exitPopup;
    [SerializeField]
    private InducePopup inducePopup;
    [SerializeField]
    private BuildingPopup buildingPopup;
    [SerializeField]
    private HelpMessage helpMessage;

    #endregion

    #region Methods (Unity)

    void Start()
    {
        // Made now, so that its Start loads the videos and interstitials while the game starts.
        _ = Context.AdManager;
        MergeCityAlarm.Register();
        Social.localUser.Authenticate(success =>
        {
            if(success)
            {
                SocialInfoReporter.SyncLeaderBoard();
                SocialInfoReporter.SyncAchievements();
            }
        });

        // Handlers are attached before CreateBoard, Deserialize and StartTutorial, so any event
        // raised while the board is built or restored already reaches them.
        board.onChangeState += OnChangeState;
        board.onClickSingleCell += OnClickSingleCell;
        board.onClickLinkedE += OnClickLinkedE;
        // Tile.UpgradeTile only turns a colour tile into E or an E into F, so a non-E type here
        // means a landmark was just made.
        board.onUpgradeCell += cell => helpMessage.ShowMessage(cell.Type == Tile.TYPE.E ? GameData.MadeLv10Message : GameData.LandmarkedMessage);
        board.onMerge += OnMerge;
        board.onFinishTutorial += () => helpMessage.ShowMessage(GameData.TutorialEndMessage);
        board.onChangeItemCount += amount =>
        {
            if(amount > 0)
            {
                helpMessage.ShowMessage(GameData.ItemMessage);
            }
        };

        board.CreateBoard(boardArea, new Size(5, 5));

        // An empty string means nothing is saved; the key is deleted at game over, so a finished
        // game never comes back.
        var saved = PlayerPrefs.GetString(saveKey, string.Empty);
        if(saved.Length > 0)
        {
            board.Deserialize(saved);
        }
        else if(Statistics.TotalPlayCount == 0)
        {
            // Reached only with no save and TotalPlayCount still 0; NewGame raises that count, so
            // the tutorial comes only on the first play.
            board.StartTutorial();
        }
        else
        {
            NewGame();
        }
    }

    void Update()
    {
        // Back is ignored unless the board is stable, so the exit popup never opens over a running
        // drop or merge.
        if(Input.GetKeyUp(KeyCode.Escape) && board.State == Board.STATE.STABLE)
        {
            board.Pause();
            exitPopup.Show(yes =>
            {
                if(yes)
                {
                    Application.Quit();
                }
                else
                {
                    board.Resume();
                }
            });
        }
    }

    #endregion

    #region Methods (Public)

    /// <summary>
    /// The scene's collection button.
    /// </summary>
    public void OnClickBuildings()
    {
        board.Pause();
        buildingPopup.Show(board.Resume);
    }

    #endregion

    #region Board events

    private void NewGame()
    {
        // Counted before the board opens, which keeps every later start with no save off the
        // tutorial branch.
        Statistics.TotalPlayCount++;
        board.Open(() =>
        {
            board.StartGame();
            helpMessage.ShowMessage(GameData.StartMessage);
        });
    }

    private void OnChangeState(Board.STATE state)
    {
        if(state == Board.STATE.STABLE)
        {
            // Saved on each settle, so an app restart resumes from the last settled board rather
            // than mid-animation.
            PlayerPrefs.SetString(saveKey, board.Serialize());

            // grades[i] true means a building of grade i is on the board; each such grade is
            // recorded, then the record is saved once.
            var grades = board.GetExistGrades();
            for(var i = 0; i < grades.Count; i++)
            {
                if(grades[i])
                {
                    BuildingRecord.UpdateBuilding(i);
                }
            }
            BuildingRecord.Save(true);

            // Only one message is shown, by priority: no links at all, then a linked E, then a
            // highlighted cell.
            if(board.LinkCount == 0)
            {
                helpMessage.ShowMessage(GameData.CrisisMessage);
            }
            else if(board.HasLinkedBuildingE)
            {
                helpMessage.ShowMessage(GameData.LandmarkableMessage);
            }
            else if(board.Highlighted)
            {
                helpMessage.ShowMessage(GameData.MergeLv10Message);
            }
        }
        else if(state == Board.STATE.GAMEOVER)
        {
            // Deleted before the player answers, so quitting during the popup starts a fresh game
            // next time.
            PlayerPrefs.DeleteKey(saveKey);
            PlayerPrefs.Save();
            continuePopup.Show(yes =>
            {
                if(yes)
                {
                    // The granted item lets the player destroy a cell through OnClickSingleCell
                    // after continuing.
                    board.IncreaseItem(1);
                    board.Continue();
                }
                else
                {
                    // The score is reported only when the player declines; Close then runs NewGame
                    // for the next round.
                    SocialInfoReporter.ReportScore(board.Score, Context.SocialPlatformBase.leaderboards[0].id);
                    board.Close(NewGame);
                }
            });
        }
    }

    private void OnClickSingleCell(Cell cell)
    {
        // With at least one item, the tap asks to spend it; otherwise the induce popup offers a
        // video for one.
        if(board.ItemCount > 0)
        {
            Confirm(cell, GameData.DestroyMessage, () =>
            {
                board.IncreaseItem(-1);
                board.DestroyCell(cell);
            });
            return;
        }

        inducePopup.Show(yes =>
        {
            if(yes)
            {
                // The item is granted only when the video reports that it was watched to the end.
                Context.AdManager.ShowVideo("item", complete =>
                {
                    if(complete)
                    {
                        board.IncreaseItem(1);
                    }
                });
            }
        });
    }

    private void OnClickLinkedE(Cell cell)
    {
        Confirm(cell, GameData.LandmarkableMessage, () => board.Merge(cell));
    }

    /// <summary>
    /// Focuses the cell and asks; yes runs onYes, no resumes the board.
    /// </summary>
    private void Confirm(Cell cell, string message, Action onYes)
    {
        board.FocusCell(cell);
        confirmPopup.Show(boardPanel, message, yes =>
        {
            // Defocus runs on both answers; only no resumes the board, and a yes leaves it to
            // onYes.
            board.Defocus();
            if(yes)
            {
                onYes();
            }
            else
            {
                board.Resume();
            }
        }, null);
    }

    /// <summary>
    /// A merge count that reaches a city grade sets off small fireworks, and the board waits.
    /// </summary>
    private bool OnMerge()
    {
        // For example, with 10 in CityGrades, the merge that makes MergeCount 10 shows fireworks
        // under the board and returns true.
        if(!GameData.CityGrades.Contains(board.MergeCount))
        {
            return false;
        }
        APPool.GetItem<SmartParticle>("FireworksSmall", board.transform);
        return true;
    }

    #endregion
}
