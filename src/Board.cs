/*
 * Runs the merge-puzzle board. It lays out a grid of pooled cells, fills empty cells by dropping
 * the tiles above them and spawning random ones from the top, finds linked groups, and merges a
 * clicked group into one cell. Play moves through STATE values that the coroutines set:
 * CreateBoard must run first, then StartGame, Deserialize or StartTutorial clear the grid and
 * begin a drop, and CoDrop ends in STABLE or GAMEOVER. Clicks are accepted only in STABLE. The
 * merge and destroy counts, the item count and the seeded generator are shared by these routines,
 * and Serialize and Deserialize save and restore them. Listeners follow progress through the
 * events.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Alpha;

public class Board : MonoBehaviour
{
    /// <summary>
    /// Set by the routines below; OnMouseDownInCell acts only in STABLE, and FocusCell uses PAUSE
    /// to block clicks.
    /// </summary>
    public enum STATE
    {
        UNKNOWN,
        INITIALIZED,
        READY,
        PAUSE,
        OPEN,
		CLOSE,
        STABLE,
        DROP,
        MERGE,
        GAMEOVER,
    }

    #region Fields (Public)

    /// <summary>
    /// Seed picked when the current game began, kept apart from Seed; Serialize writes both.
    /// </summary>
    public long StartSeed { get; private set; }

    /// <summary>
    /// Items the player still holds; a drop that finds no link ends the game only when this is
    /// zero.
    /// </summary>
    public int ItemCount { get; private set; }

    /// <summary>
    /// Size of the board.
    /// </summary>
    public Size BoardSize { get; private set; }

    /// <summary>
    /// Size of the cells.
    /// </summary>
    public Vector2 CellSize { get; private set; }

    /// <summary>
    /// Rate of tile size per cell size;
    /// </summary>
    public Vector2 TileScale { get; private set; }

    /// <summary>
    /// Central position of the first cells.
    /// </summary>
    public Vector2 FirstCellPosition { get; private set; }

    /// <summary>
    /// Probability setting for current merge count.
    /// </summary>
    public Probability CurrentProbability { get; private set; }

    /// <summary>
    /// Focused cell by tutorial step.
    /// </summary>
    public Cell FocusedCell { get; private set; }

    /// <summary>
    /// Set by StartTutorial and cleared by UpdateTutorialEvent once every tutorial step is used;
    /// Clear does not reset it.
    /// </summary>
    public bool IsTutorialMode { get; private set; }
    #endregion

    #region Fields (Private)

    [SerializeField]
    private SpriteRenderer background;
    [SerializeField]
    private SpriteRenderer bgOutline;
    [SerializeField]
    private SpriteRenderer curtain;
    [SerializeField]
    private SpriteRenderer mask;
    [SerializeField]
    private TextMesh tutorialMessage;

    /// <summary>
    /// Cells in row-major order from the bottom row up, index = BoardSize.Width * y + x, filled by
    /// CreateBoard.
    /// </summary>
    private List<Cell> cells = new List<Cell>();
    private MSRandom random;
    /// <summary>
    /// Full background size reached at the end of CoOpen, computed in CreateBoard.
    /// </summary>
    private Vector2 bgSize;

    /// <summary>
    /// Cells destroyed this game; added to MergeCount to pick the current tutorial step.
    /// </summary>
    private int destroyedCount;

    #endregion

    #region Events

    /// <summary>
    /// Raised after each merge; if it returns true the merge routine waits two extra seconds before
    /// dropping. With several handlers, only the last one's return value counts.
    /// </summary>
    public event Func<bool> onMerge;
    public event Action<STATE> onChangeState;
    public event Action<Cell> onClickSingleCell;
    public event Action<Cell> onClickLinkedE;
    public event Action<Cell> onUpgradeCell;
    public event Action onResume;
    public event Action<TutorialStep> onChangeTutorialStep;
    public event Action onFinishTutorial;
    /// <summary>
    /// Handlers receive the amount added, not the new total.
    /// </summary>
    public event Action<int> onChangeItemCount;

    #endregion

    #region Methods (Unity)

    /// <summary>
    /// Starts on the first probability entry and seeds the generator with Random.Range(0, 1000), an
    /// int from 0 to 999; StartGame and the loaders replace this seed.
    /// </summary>
    void Awake()
    {
        CurrentProbability = GameData.Probabilities[0];

        tutorialMessage.SetSortingOrder(45);

        random = new MSRandom(UnityEngine.Random.Range(0, 1000));
    }

    /// <summary>
    /// Pressing 1 forces GAMEOVER; releasing 2 sets MergeCount to 699, which makes its setter pick
    /// the probability entry for that count.
    /// </summary>
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Alpha1))
        {
            State = STATE.GAMEOVER;
        }

        if(Input.GetKeyUp(KeyCode.Alpha2))
        {
            MergeCount = 699;
        }
    }
    #endregion

    #region Fields (Field)

    private STATE state;
    /// <summary>
    /// Assigning the current value again does nothing, so onChangeState fires once per real change.
    /// </summary>
    public STATE State 
    {
        get { return state; }
        set
        {
            if(state == value)
            {
                return;
            }

            state = value;

            if(onChangeState != null)
            {
                onChangeState(state);
            }
        }
    }

    public long Seed
    {
        get { return random.Seed; }
        private set { random.Seed = value; }
    }

    /// <summary>
    /// Computed on every read by summing each cell's Score.
    /// </summary>
    public int Score
    {
        get
        {
            var score = 0;
            for(int i = 0; i < cells.Count; i++)
            {
                score += cells[i].Score;
            }
            return score;
        }
    }

    private int mergeCount;
    /// <summary>
    /// The setter scans GameData.Probabilities from the end and keeps the last entry whose section
    /// is at most the new count. With sections 0, 100 and 300, a count of 150 selects entry 1; if
    /// no section fits, the scan ends on entry 0. Assigning the current value skips the scan, and a
    /// landmark merge can override CurrentProbability until the count next changes.
    /// </summary>
    public int MergeCount
    {
        get { return mergeCount; }
        private set
        {
            if(mergeCount == value)
            {
                return;
            }

            mergeCount = value;
            for(int i = GameData.Probabilities.Count - 1; i >= 0; i--)
            {
                CurrentProbability = GameData.Probabilities[i];
                if(mergeCount >= CurrentProbability.section)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Color probability for current merge count.
    /// </summary>
    public int[] ColorProbability
    {
        get
        {
            return CurrentProbability.colorProbability;
        }
    }

    /// <summary>
    /// Level probability for current merge count.
    /// </summary>
    public int[] LevelProbability
    {
        get
        {
            return CurrentProbability.levelProbability;
        }
    }

    public int LinkCount
    {
        get;
        private set;
    }

    public bool HasLinkedBuildingE
    {
        get;
        private set;
    }

    public bool Highlighted
    {
        get;
        private set;
    }

    /// <summary>
    /// Returns null outside the grid, so neighbour lookups at the edges need no range checks. With
    /// Width 5, (2, 3) reads cells[17].
    /// </summary>
    public Cell this[int x, int y]
    {
        get 
        {
            if(x < 0 || x >= BoardSize.Width)
            {
                return null;
            }
            if(y < 0 || y >= BoardSize.Height)
            {
                return null;
            }
            return cells[BoardSize.Width * y + x];
        }
    }

    public Cell this[Point p]
    {
        get
        {
            return this[p.X, p.Y];
        }
    }
    #endregion

    #region Methods (Public)

	/// <summary>
	/// Accepted only in STABLE and, in tutorial mode, only where GameData.IsSuitableTutorialTouch
	/// accepts the coordinate for step MergeCount + destroyedCount. Holding Control turns the tile
	/// into type E at level 0 and refreshes it and its four neighbours. Otherwise an unlinked cell
	/// goes to onClickSingleCell, a linked type E cell goes to onClickLinkedE, and any other link
	/// starts a merge.
	/// </summary>
	public void OnMouseDownInCell(Cell cell)
	{
        if(State != STATE.STABLE)
        {
            return;
        }

        if(IsTutorialMode && !GameData.IsSuitableTutorialTouch(MergeCount + destroyedCount, cell.Coordinate))
        {
            return;
        }

		var link = cell.GetLink();
        if(UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl))
        {
            cell.CurrentTile.ResetTile(Tile.TYPE.E, 0, this.CellSize);
            cell.Refresh();
            if(cell.Left != null)
            {
                cell.Left.Refresh();
            }
            if(cell.Right != null)
            {
                cell.Right.Refresh();
            }
            if(cell.Up != null)
            {
                cell.Up.Refresh();
            }
            if(cell.Down != null)
            {
                cell.Down.Refresh();
            }
        }
		else if(link == null)
		{
			if(onClickSingleCell != null)
			{
				onClickSingleCell(cell);
			}
		}
		else if(cell.Type == Tile.TYPE.E)
		{
			if(onClickLinkedE != null)
			{
				onClickLinkedE(cell);
			}
		}
        else
        {
            StartCoroutine(CoMerge(link));
        }
	}

    /// <summary>
    /// Returns the old cells to the pool, then lays out a fresh grid centred on the board's
    /// transform, with rows going up in y. For a 5 by 7 area split into 5 by 7 cells, CellSize is
    /// (1, 1) and the first cell sits at (-2, -3). The background stays hidden until CoOpen grows
    /// it.
    /// </summary>
    public void CreateBoard(Vector2 boardArea, Size boardSize)
    {
        BoardSize = boardSize;

        background.gameObject.SetActive(false);
        // The background keeps the area's width, and its height is the area's height times a fixed
        // factor.
        bgSize = new Vector2(boardArea.x, boardArea.y * 1.0204081632653061224489795918367f);

        for(var i = 0; i < cells.Count; i++)
        {
            APPool.Abandon(cells[i]);
        }
        cells.Clear();

        CellSize = new Vector2(boardArea.x / BoardSize.Width, boardArea.y / BoardSize.Height);

        FirstCellPosition = boardArea * -0.5f + CellSize * 0.5f;

        for(int y = 0; y < BoardSize.Height; y++) 
        {
            for(int x = 0; x < BoardSize.Width; x++) 
            {
                var cell = APPool.GetItem<Cell>("Cell", transform);
                cell.ResetCell(this, CellSize, new Point(x, y));
                cell.LocalPosition = new Vector2(FirstCellPosition.x + CellSize.x * x, FirstCellPosition.y + CellSize.y * y);
                cells.Add(cell);
            }
        }

        State = STATE.INITIALIZED;
    }
        
    /// <summary>
    /// Clear resets ItemCount to 0, so the two starting items are given after it.
    /// </summary>
    public void StartGame()
    {
        Clear();

        ItemCount = 2;
        
        // Set seed in information
        if(GameData.Seed > 0)
        {
            // A fixed GameData.Seed wins. Otherwise early games take EasySeeds by play count, so
            // the third play uses EasySeeds[2]; later games get a seed from 0 to 999.
            Seed = GameData.Seed;
        }
        else if(Statistics.TotalPlayCount <= GameData.EasySeeds.Count)
        {
            Seed = GameData.EasySeeds[Statistics.TotalPlayCount - 1];
        }
        else
        {
            Seed = UnityEngine.Random.Range(0, 1000);
        }
        StartSeed = Seed;

        // The board is empty after Clear, so this drop fills every cell with new tiles.
        StartCoroutine(CoDrop());
    }

    public void Open(Action onComplete)
    {
        StartCoroutine(CoOpen(onComplete));
    }

    public void Close(Action onComplete)
    {
        StartCoroutine(CoClose(onComplete));
    }

    public void Pause()
    {
        State = STATE.PAUSE;
    }

    /// <summary>
    /// Listeners hear onResume before the state returns to STABLE; Continue sets STABLE without the
    /// event.
    /// </summary>
    public void Resume()
    {
        if(onResume != null)
        {
            onResume();
        }

        State = STATE.STABLE;
    }

    public void Continue()
    {
        State = STATE.STABLE;
    }

    /// <summary>
    /// Merges the link that contains this cell after a half-second delay.
    /// </summary>
    public void Merge(Cell cell)
    {
        var link = cell.GetLink();

        StartCoroutine(CoMerge(link, 0.5f));
    }

    /// <summary>
    /// Removes the cell's tile with an effect and refills the gap by dropping after half a second;
    /// the destroy moves the tutorial step on just as a merge does.
    /// </summary>
    public void DestroyCell(Cell cell)
    {
        Dehighlight();

        APPool.Abandon(cell.CurrentTile);
        cell.CurrentTile = null;
        APPool.GetItem<SmartParticle>("Boom", cell.transform);

        destroyedCount++;

        UpdateTutorialEvent();

        StartCoroutine(CoDrop(0.5f));
    }

    public void IncreaseItem(int amount)
    {
        ItemCount += amount;

        if(onChangeItemCount != null)
        {
            onChangeItemCount(amount);
        }
    }

    /// <summary>
    /// Builds each cell's string followed by '|', then a trailer
    /// ItemCount,MergeCount,StartSeed,Seed, and encrypts the whole text.
    /// </summary>
    public string Serialize()
    {
        var dataString = string.Empty;

        for(int i = 0; i < cells.Count; i++)
        {
            dataString += cells[i].Serialize() + "|";
        }

        dataString += string.Format("{0},{1},{2},{3}", ItemCount, MergeCount, StartSeed, Seed);

        return APCryptography.Encrypt(dataString);
    }

    /// <summary>
    /// Reverses Serialize. The grid must already have the saved size, since part i goes to cells[i]
    /// and the last part holds the trailer. Refresh runs in a second pass, after every cell has its
    /// tile. MergeCount is set after Clear zeroed it, so its setter picks the matching probability;
    /// then the board opens and drops.
    /// </summary>
    public bool Deserialize(string data)
    {
        Clear();

        #region Create cell datas
        var decrypted = APCryptography.Decrypt(data);
        var splited = decrypted.Split('|');
        for(int i = 0; i < cells.Count; i++)
        {
            var tile = APPool.GetItem<Tile>("Tile", cells[i].transform);
            cells[i].CurrentTile = tile;
            tile.Deserialize(splited[i], CellSize);
        }
        for(int i = 0; i < cells.Count; i++)
        {
            cells[i].Refresh();
        }

        var additionalDatas = splited[splited.Length - 1].Split(',');
        ItemCount = int.Parse(additionalDatas[0]);
        MergeCount = int.Parse(additionalDatas[1]);
        StartSeed = long.Parse(additionalDatas[2]);
        Seed = long.Parse(additionalDatas[3]);
        #endregion

        StartCoroutine(CoStart());

        return true;
    }

    /// <summary>
    /// Places GameData.TutorialTiles into the first cells in row-major order from the bottom, gives
    /// three items and the fixed tutorial seed, then opens the board. The drop in CoStart fills any
    /// cells left empty.
    /// </summary>
    public void StartTutorial()
    {
        Clear();

        for(int i = 0; i < GameData.TutorialTiles.Count; i++)
        {
            var tile = APPool.GetItem<Tile>("Tile", cells[i].transform);
            cells[i].CurrentTile = tile;
            var tutorialTile = GameData.TutorialTiles[i];
            tile.ResetTile(tutorialTile.Type, tutorialTile.Level, CellSize);
        }
        for(int i = 0; i < cells.Count; i++)
        {
            cells[i].Refresh();
        }

        ItemCount = 3;
        IsTutorialMode = true;

        Seed = GameData.TutorialSeed;
        StartSeed = Seed;

        StartCoroutine(CoStart());
    }

	/// <summary>
	/// One flag per grade sprite, set true for each grade present on the board; every cell must
	/// hold a tile here.
	/// </summary>
	public List<bool> GetExistGrades()
	{
		var result = new List<bool>();

		for(var i = 0; i < GameData.GradeSprites.Count; i++)
		{
			result.Add(false);
		}

		for(int i = 0; i < cells.Count; i++)
		{
			result[cells[i].CurrentTile.Grade] = true;
		}

		return result;
	}

    /// <summary>
    /// Focus the cell
    /// </summary>
    public void FocusCell(Cell cell)
    {
        // Pausing leaves the board out of STABLE, so clicks are ignored while the cell is focused.
        Pause();

        cell.Focus = true;
        FocusedCell = cell;
    }

    /// <summary>
    /// Release focused cell.
    /// </summary>
    public Cell Defocus()
    {
        // Hands back the cell that was focused so the caller can act on it; FocusCell must have
        // run first.
        var result = FocusedCell;
        FocusedCell = null;

        result.Focus = false;

        return result;
    }

    /// <summary>
    /// Clear board.
    /// </summary>
    public void Clear()
    {
        // Leaves the cells in place and resets the counters; setting MergeCount to 0 reruns the
        // probability scan when the count was non-zero. IsTutorialMode and the seeds are
        // untouched.
        for(int i = 0; i < cells.Count; i++)
        {
            cells[i].Clear();
        }

        ItemCount = 0;
        MergeCount = 0;
        destroyedCount = 0;
        State = STATE.READY;
    }

    #endregion

    #region Routines

    /// <summary>
    /// Lets the opening animation finish before the first drop, so tiles fall only onto an open
    /// board.
    /// </summary>
    IEnumerator CoStart()
    {
        yield return StartCoroutine(CoOpen(null));
        yield return StartCoroutine(CoDrop());
    }

    /// <summary>
    /// Covers the tiles, then grows the background in three tweens: to a small square, then to full
    /// width at that height, then to full size. It uncovers the tiles and calls onComplete after a
    /// short pause.
    /// </summary>
    IEnumerator CoOpen(Action onComplete)
    {
        State = STATE.OPEN;

        for(var i = 0; i < cells.Count; i++)
        {
            if(cells[i].CurrentTile != null)
            {
                cells[i].CurrentTile.CoverMask();
            }
        }

        background.gameObject.SetActive(true);

        background.size = Vector2.zero;
        bgOutline.size = Vector2.zero;
        var tween = DOTween.To(GetBackgroundSize, SetBackgroundSize, Vector2.one * 0.05f, 0.1f).SetEase(Ease.Linear);
        yield return tween.WaitForCompletion();

        tween = DOTween.To(GetBackgroundSize, SetBackgroundSize, new Vector2(bgSize.x, 0.05f), 0.5f).SetEase(Ease.OutBack);
        yield return tween.WaitForCompletion();

        tween = DOTween.To(GetBackgroundSize, SetBackgroundSize, bgSize, 0.2f).SetEase(Ease.OutQuad);
        yield return tween.WaitForCompletion();

        for(var i = 0; i < cells.Count; i++)
        {
            if(cells[i].CurrentTile != null)
            {
                cells[i].CurrentTile.TakeOffMask();
            }
        }

        yield return new WaitForSeconds(0.2f);

        if(onComplete != null)
        {
            onComplete();
        }
    }

	/// <summary>
	/// Reverse of CoOpen: collapses the background to a strip, then a small square, then nothing,
	/// and hides it. Every cell must hold a tile.
	/// </summary>
	IEnumerator CoClose(Action onComplete)
	{
        State = STATE.CLOSE;

        for(var i = 0; i < cells.Count; i++)
        {
            cells[i].CurrentTile.CoverMask();
        }

		var tween = DOTween.To(GetBackgroundSize, SetBackgroundSize, new Vector2(bgSize.x, 0.05f), 0.2f).SetEase(Ease.OutBack);
		yield return tween.WaitForCompletion();

		tween = DOTween.To(GetBackgroundSize, SetBackgroundSize, Vector2.one * 0.05f, 0.5f).SetEase(Ease.OutQuad);
		yield return tween.WaitForCompletion();

		tween = DOTween.To(GetBackgroundSize, SetBackgroundSize, Vector2.zero, 0.1f).SetEase(Ease.Linear);
		yield return tween.WaitForCompletion();

		background.gameObject.SetActive(false);

		if(onComplete != null)
		{
			onComplete();
		}
	}

    private Vector2 GetBackgroundSize()
    {
        return background.size;
    }

    private void SetBackgroundSize(Vector2 size)
    {
        // Tween setter; the outline always takes the same size as the background.
        background.size = size;
        bgOutline.size = size;
    }

    /// <summary>
    /// Walks up from the cell and returns the first tile found above it, or null when the column
    /// above is empty; the cell's own tile is not checked.
    /// </summary>
    private Tile GetTopTile(Cell cell)
    {
		Tile result = null;

        while(cell.Up != null && result == null)
        {
			cell = cell.Up;
			result = cell.CurrentTile;
        }

        return result;
    }

    /// <summary>
    /// Refills empty cells column by column, waits for the fall animations, then finds links to
    /// choose between STABLE and GAMEOVER.
    /// </summary>
    IEnumerator CoDrop(float delay = 0f)
    {
        State = STATE.DROP;

		if(delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		for(int x = 0; x < BoardSize.Width; x++) 
		{
			var dropped = new List<Tile>();

            // Start creating tile from base.
			for(int y = 0; y < BoardSize.Height; y++) 
			{
				// Scanning bottom-up, each empty cell takes the nearest tile above it. The cell
				// that tile leaves is emptied and gets filled later in the same scan.
				if(this[x, y].CurrentTile != null)
				{
					continue;
				}

				var cell = this[x, y];
				var topTile = GetTopTile(cell);
				// Nothing remains above, so a tile is spawned from the current probabilities.
				if(topTile == null)
				{
					topTile = APPool.GetItem<Tile>("Tile");
                    cell.CurrentTile = topTile;
					topTile.ResetTile(GetNewTileType(), GetNewTileLevel(), CellSize);
					// Spawned tiles start above the board, stacked in spawn order. With Height 7,
					// the first spawn for row 5 starts 2 rows up (row 7), and the next for row 6
					// starts (7 - 6 + 1) = 2 rows up (row 8), so they fall in a line.
					topTile.LocalPosition = new Vector2(0, (BoardSize.Height - y + dropped.Count) * CellSize.y);
                    dropped.Add(topTile);
				}
				else
				{
                    // Clears the source cell so that the later upward scans treat it as empty.
                    topTile.CurrentCell.CurrentTile = null;
					cell.CurrentTile = topTile;
				}
                cell.Drop();
			}
		}

        for(var i = 0; i < cells.Count; i++)
		    cells[i].Refresh();

		// Polls once per frame until no cell reports the DROP state.
		var dropping = true;
		while(dropping)
		{
			dropping = false;
            for(var i = 0; i < cells.Count; i++)
			{
				if(cells[i].State == Tile.STATE.DROP)
				{
					dropping = true;
					yield return null;
					break;
				}
			}
		}

		for(var i = 0; i < cells.Count; i++)
			cells[i].Refresh();

        var links = GetLinks();
        LinkCount = links.Count;
        HasLinkedBuildingE = false;

        // The game ends only when there is no link and no item left; holding an item lets play go
        // on without a link.
        if(links.Count == 0 && ItemCount == 0)
        {
            State = STATE.GAMEOVER;
        }
        else
        {
            for(int i = 0; i < links.Count; i++)
            {
                Highlight(links[i]);

                // HasLinkedBuildingE becomes true when any link starts with a type E cell.
                if(links[i][0].Type == Tile.TYPE.E)
                {
                    HasLinkedBuildingE = true;
                }
            }

            State = STATE.STABLE;
        }

        // Runs on both outcomes; it returns at once outside tutorial mode.
        MaskForTutorial();
    }

    /// <summary>
    /// Shows the curtain over the board, cuts a mask around the current step's cells and lifts
    /// their tiles one sorting order above the curtain. The step index is MergeCount +
    /// destroyedCount; the bounds start from the first point's collider and grow to cover the rest.
    /// </summary>
    private void MaskForTutorial()
    {
        if(!IsTutorialMode)
        {
            return;
        }

        ResetSortingOrders();

        curtain.size = background.size;
        curtain.gameObject.SetActive(true);
        mask.gameObject.SetActive(true);
        tutorialMessage.gameObject.SetActive(true);

        var step = GameData.TutorialSteps[MergeCount + destroyedCount];
        var bounds = new Bounds();
        for(int i = 0; i < step.points.Count; i++)
        {
            if(i == 0)
            {
                bounds = this[step.points[i]].BC.bounds;
            }
            else
            {
                bounds.Encapsulate(this[step.points[i]].BC.bounds);
            }

            this[step.points[i]].CurrentTile.SortingOrder = curtain.sortingOrder + 1;
        }

        mask.transform.position = bounds.center;
        mask.size = bounds.size;
        // The stored message marks line breaks with the two characters backslash and n.
        tutorialMessage.text = step.helpMessage.Replace("\\n", "\n");
    }

    private void ResetSortingOrders()
    {
        for(var i = 0; i < cells.Count; i++)
        {
            cells[i].ResetSortingOrder();
        }
    }

    /// <summary>
    /// Draws a number and walks the cumulative color weights. With weights 30, 30, 40, a draw of 45
    /// passes 30 and stops under 60, giving index 1 and type value 2, because the types start one
    /// past the enum's first value. If the weights total less than the draw, UNKNOWN is returned.
    /// </summary>
    private Tile.TYPE GetNewTileType()
    {
        var index = random.Next(100);

        var probability = 0;
        for(int i = 0; i < ColorProbability.Length; i++)
        {
            probability += ColorProbability[i];
            if(index < probability)
            {
                return (Tile.TYPE)(i + 1);
            }
        }

        return Tile.TYPE.UNKNOWN;
    }

    /// <summary>
    /// Walks the level weights in the same cumulative way and maps the chosen index through
    /// GameData.GetGradeByIndex; returns -1 when no weight range holds the draw.
    /// </summary>
    private int GetNewTileLevel()
    {
        var index = random.Next(100);

        var probability = 0;
        for(int i = 0; i < LevelProbability.Length; i++)
        {
            probability += LevelProbability[i];
            if(index < probability)
            {
                return GameData.GetGradeByIndex(i);
            }
        }

        return -1;
    }

    /// <summary>
    /// Hides the tutorial overlays and moves the highest level into link[0], then animates the
    /// other cells into it. It then runs repeated building upgrades, counts the merge, handles type
    /// E and F results and finally drops to refill.
    /// </summary>
    IEnumerator CoMerge(List<Cell> link, float delay = 0f)
    {
        State = STATE.MERGE;

        if(IsTutorialMode)
        {
            curtain.gameObject.SetActive(false);
            mask.gameObject.SetActive(false);
            tutorialMessage.gameObject.SetActive(false);
        }

		if(delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

        RearrangeLink(ref link);
        
        var center = link[0];
        // Each merged cell adds its Level + 1, so cells at levels 0 and 2 add 1 + 3 = 4 levels to
        // the center; their ExtraLevel values add as well.
        var increasedLevel = 0;
        var increasedExtraLevel = 0;
        var seq = DOTween.Sequence();
        Dehighlight();
        center.CurrentTile.Decouple();
        for(int i = 1; i < link.Count; i++)
        {
            // All moves start together at time 0 of the sequence.
            seq.Insert(0f, link[i].MergeTo(center));
            increasedLevel += link[i].Level + 1;
            increasedExtraLevel += link[i].ExtraLevel;
        }
        center.IncreaseLevel(increasedLevel);
        center.IncreaseExtraLevel(increasedExtraLevel);

        APSound.Play("merge");

        yield return seq.WaitForCompletion();

        var count = 0;

        // Loops while UpgradeBuilding returns a tween, waiting for each one to finish before
        // asking again. The sounds run upgrade_0, upgrade_1 and so on, capped at upgrade_6.
        var upgrade = center.UpgradeBuilding();
        while(upgrade != null)
        {
            APSound.Play("upgrade_" + count);

            APPool.GetItem<SmartParticle>("StarRing", center.transform);

            yield return upgrade.WaitForCompletion();
            upgrade = center.UpgradeBuilding();
            count = Mathf.Min(6, ++count);
        }

        center.UpgradeTile();
        
        // Counted after the animations, so the setter may move to a new probability entry before
        // the drop.
        MergeCount++;

        if(center.Type == Tile.TYPE.E)
        {
            if(onUpgradeCell != null)
            {
                onUpgradeCell(center);
            }
        }
        else if(center.Type == Tile.TYPE.F)
        {
            center.Refresh();
            // A landmark grants the item count from GameData.Landmarks for its level without
            // raising onChangeItemCount. It also forces the last probability entry until
            // MergeCount next changes.
            ItemCount += GameData.Landmarks[center.Level].item;
            var particle = APPool.GetItem<SmartParticle>("LandmarkTile", center.CurrentTile.transform);
            particle.transform.localPosition = Vector3.up * 0.538f;
            // Scales the effect in proportion to the cell's width.
            particle.transform.localScale = Vector3.one * (center.Size.x / 2.140845f);
            CurrentProbability = GameData.Probabilities[GameData.Probabilities.Count - 1];

            if(onUpgradeCell != null)
            {
                onUpgradeCell(center);
            }

            yield return new WaitForSeconds(2f);
        }

        if(onMerge != null && onMerge())
        {
            yield return new WaitForSeconds(2f);
        }

        // Runs before the drop, so listeners see the next step while the tiles fall.
        UpdateTutorialEvent();

        StartCoroutine(CoDrop());
    }

    /// <summary>
    /// Past the last step, tutorial mode ends and the sorting orders are restored before
    /// onFinishTutorial runs; otherwise the next step is announced.
    /// </summary>
    private void UpdateTutorialEvent()
    {
        if(IsTutorialMode)
        {
            if(MergeCount + destroyedCount < GameData.TutorialSteps.Count)
            {
                if(onChangeTutorialStep != null)
                {
                    onChangeTutorialStep(GameData.TutorialSteps[MergeCount + destroyedCount]);
                }
            }
            else
            {
                IsTutorialMode = false;
                ResetSortingOrders();

                if(onFinishTutorial != null)
                {
                    onFinishTutorial();
                }
            }
        }
    }

    /// <summary>
    /// Finds the first cell with the strictly highest Level and swaps it with link[0], which
    /// CoMerge uses as the merge center. With levels 1, 3, 3, index 1 is chosen.
    /// </summary>
    private void RearrangeLink(ref List<Cell> link)
    {
        var maxIndex = 0;
        for(int i = 1; i < link.Count; i++)
        {
            if(link[i].Level > link[maxIndex].Level)
            {
                maxIndex = i;
            }
        }
        if(maxIndex > 0)
        {
            link[0].Swap(link[maxIndex]);
        }
    }

    /// <summary>
    /// Each cell joins at most one link, because cells already in a found link are skipped; type F
    /// cells never start a link.
    /// </summary>
    private List<List<Cell>> GetLinks()
    {
        var links = new List<List<Cell>>();
        var includedCells = new List<Cell>();
        for(var i = 0; i < cells.Count; i++)
        { 
            if(includedCells.Contains(cells[i]))
            {
                continue;
            }

            if(cells[i].Type == Tile.TYPE.F)
            {
                continue;
            }

            var link = cells[i].GetLink();
            if(link == null)
            {
                continue;
            }

            links.Add(link);
            includedCells.AddRange(link);
        }
        return links;
    }

    /// <summary>
    /// Type E and F links are never highlighted; other links light up only when the sum of Level +
    /// 1 over the link reaches GameData.Buildings.Count. With 4 buildings, three level-0 tiles give
    /// 3 and stay plain, while two level-1 tiles give 4 and light up.
    /// </summary>
    private void Highlight(List<Cell> link)
    {
        if(link[0].Type == Tile.TYPE.E || link[0].Type == Tile.TYPE.F)
        {
            return;
        }

        var count = 0;
        for(var i = 0; i < link.Count; i++)
        {
            count += link[i].CurrentTile.Level + 1;
        }

        if(count < GameData.Buildings.Count)
        {
            return;
        }

        for(var i = 0; i < link.Count; i++)
        {
            link[i].Highlight();
        }
        Highlighted = true;
    }

    /// <summary>
    /// Clears every cell's highlight; merges and destroys call this before changing tiles.
    /// </summary>
    private void Dehighlight()
    {
        for(var i = 0; i < cells.Count; i++)
        {
            cells[i].Dehighlight();
        }

        Highlighted = false;
    }

    #endregion
}
