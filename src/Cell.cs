using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Alpha;

/// <summary>
/// One square of the board. It holds at most one tile and answers for it: type, level, the group of
/// same-type neighbours, merging, upgrades and the player's touch.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class Cell : MonoBehaviour
{
    // Tiles sort by row below the board's curtain, lower rows in front.
    private const int baseSortingOrder = 10;

    #region Fields

    private Board board;
    private Tile currentTile;
    private BoxCollider2D bc;

    #endregion

    #region Properties

    public Point Coordinate { get; private set; }

    public Vector2 Size { get; private set; }

    public bool Focus { get; set; }

    public bool Highlighted { get; private set; }

    public BoxCollider2D BC
    {
        get { return bc ?? (bc = GetComponent<BoxCollider2D>()); }
    }

    public Vector2 LocalPosition
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    /// <summary>
    /// Setting a tile links it to this cell and parents it here where it stands, so a moved tile
    /// falls from there.
    /// </summary>
    public Tile CurrentTile
    {
        get { return currentTile; }
        set
        {
            currentTile = value;
            if(value != null)
            {
                value.CurrentCell = this;
                value.transform.SetParent(transform, true);
            }
        }
    }

    public Cell Left { get { return board[Coordinate.X - 1, Coordinate.Y]; } }
    public Cell Right { get { return board[Coordinate.X + 1, Coordinate.Y]; } }
    public Cell Up { get { return board[Coordinate.X, Coordinate.Y + 1]; } }
    public Cell Down { get { return board[Coordinate.X, Coordinate.Y - 1]; } }

    public Tile.TYPE Type { get { return currentTile == null ? Tile.TYPE.UNKNOWN : currentTile.Type; } }
    public int Level { get { return currentTile == null ? 0 : currentTile.Level; } }
    public int ExtraLevel { get { return currentTile == null ? 0 : currentTile.ExtraLevel; } }
    public int Score { get { return currentTile == null ? 0 : currentTile.Score; } }
    public Tile.STATE State { get { return currentTile == null ? Tile.STATE.STABLE : currentTile.State; } }

    #endregion

    #region Methods (Unity)

    void OnMouseDown()
    {
        board.OnMouseDownInCell(this);
    }

    #endregion

    #region Methods (Public)

    public void ResetCell(Board board, Vector2 cellSize, Point point)
    {
        this.board = board;
        Size = cellSize;
        Coordinate = point;
        BC.size = cellSize;
        currentTile = null;
        Focus = false;
        Highlighted = false;
    }

    /// <summary>
    /// This cell first, then every cell joined to it through neighbours of its type. Null for a
    /// lone tile, an empty cell or a landmark.
    /// </summary>
    public List<Cell> GetLink()
    {
        if(currentTile == null || Type == Tile.TYPE.F)
        {
            return null;
        }

        var link = new List<Cell> { this };
        for(var i = 0; i < link.Count; i++)
        {
            foreach(var next in new Cell[] { link[i].Left, link[i].Right, link[i].Up, link[i].Down })
            {
                if(next != null && next.Type == Type && !link.Contains(next))
                {
                    link.Add(next);
                }
            }
        }
        return link.Count > 1 ? link : null;
    }

    public void Refresh()
    {
        if(currentTile == null)
        {
            return;
        }

        currentTile.Refresh();
        ResetSortingOrder();
        currentTile.Couple(IsJoined(Left), IsJoined(Right), IsJoined(Up), IsJoined(Down));
    }

    public void ResetSortingOrder()
    {
        if(currentTile != null)
        {
            currentTile.SortingOrder = baseSortingOrder + board.BoardSize.Height - Coordinate.Y;
        }
    }

    public void Drop()
    {
        currentTile.Drop();
    }

    /// <summary>
    /// Moves the tile onto center; once there it goes back to the pool and this cell is empty.
    /// </summary>
    public Tween MergeTo(Cell center)
    {
        var tile = currentTile;
        return tile.transform.DOMove(center.transform.position, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
        {
            APPool.Abandon(tile);
            CurrentTile = null;
        });
    }

    public void IncreaseLevel(int amount)
    {
        currentTile.Level += amount;
    }

    public void IncreaseExtraLevel(int amount)
    {
        currentTile.ExtraLevel += amount;
    }

    public Tween UpgradeBuilding()
    {
        return currentTile.UpgradeBuilding();
    }

    public void UpgradeTile()
    {
        currentTile.UpgradeTile();
    }

    public void Swap(Cell other)
    {
        var tile = currentTile;
        CurrentTile = other.currentTile;
        other.CurrentTile = tile;
        currentTile.LocalPosition = Vector2.zero;
        tile.LocalPosition = Vector2.zero;
    }

    public void Highlight()
    {
        Highlighted = true;
    }

    public void Dehighlight()
    {
        Highlighted = false;
    }

    public void Clear()
    {
        if(currentTile != null)
        {
            APPool.Abandon(currentTile);
            CurrentTile = null;
        }
        Focus = false;
        Dehighlight();
    }

    public string Serialize()
    {
        return currentTile.Serialize();
    }

    #endregion

    private bool IsJoined(Cell other)
    {
        return other != null && Type != Tile.TYPE.F && other.Type == Type;
    }
}
