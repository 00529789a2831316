using UnityEngine;
using DG.Tweening;

/// <summary>
/// A building on the board. A to D are the four colours, E the top building made by merging and F a
/// landmark. While DROP it falls to its cell's centre and bounces there until it rests.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class Tile : MonoBehaviour
{
    public enum TYPE
    {
        UNKNOWN,
        A,
        B,
        C,
        D,
        E,
        F,
    }

    public enum STATE
    {
        STABLE,
        DROP,
    }

    #region Fields

    private SpriteRenderer spriteRenderer;
    // The building on show; it trails Level while a merge plays its upgrade steps.
    private int shownLevel;
    // Falling speed, downward positive.
    private float speed;

    #endregion

    #region Properties

    public TYPE Type { get; private set; }

    public int Level { get; set; }

    public int ExtraLevel { get; set; }

    public STATE State { get; private set; }

    public Cell CurrentCell { get; set; }

    /// <summary>
    /// Joins toward the left, right, upper and lower neighbour.
    /// </summary>
    public bool[] Joins { get; private set; }

    public Vector2 LocalPosition
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    public int SortingOrder
    {
        get { return SR.sortingOrder; }
        set { SR.sortingOrder = value; }
    }

    public int Grade
    {
        get { return Building.grade; }
    }

    public int Score
    {
        get { return Building.point + (Type == TYPE.E ? ExtraLevel * GameData.ExtraLevelPoint : 0); }
    }

    private Building Building
    {
        get
        {
            switch(Type)
            {
                case TYPE.E:
                    return GameData.Buildings[LastBuilding];
                case TYPE.F:
                    return GameData.Landmarks[Level];
                default:
                    return GameData.Buildings[Mathf.Min(Level, LastBuilding)];
            }
        }
    }

    private static int LastBuilding
    {
        get { return GameData.Buildings.Count - 1; }
    }

    private SpriteRenderer SR
    {
        get { return spriteRenderer ?? (spriteRenderer = GetComponent<SpriteRenderer>()); }
    }

    #endregion

    #region Methods (Unity)

    void Update()
    {
        if(State != STATE.DROP)
        {
            return;
        }

        speed += GameData.Acceleration * Time.deltaTime;
        var y = LocalPosition.y - speed * Time.deltaTime;
        if(y <= 0f)
        {
            y = 0f;
            if(speed > GameData.BounceThreshold)
            {
                speed = -speed * GameData.BounceRate;
            }
            else
            {
                State = STATE.STABLE;
            }
        }
        LocalPosition = new Vector2(0f, y);
    }

    #endregion

    #region Methods (Public)

    /// <summary>
    /// A fresh tile at its cell's centre, sized to the cell.
    /// </summary>
    public void ResetTile(TYPE type, int level, Vector2 cellSize)
    {
        Type = type;
        Level = level;
        ExtraLevel = 0;
        State = STATE.STABLE;
        shownLevel = Mathf.Min(level, LastBuilding);
        LocalPosition = Vector2.zero;
        transform.localScale = Vector3.one;
        SR.size = cellSize;
        Decouple();
        Refresh();
    }

    public void Drop()
    {
        State = STATE.DROP;
        speed = GameData.StartDropSpeed;
    }

    /// <summary>
    /// "type,level,extraLevel", as Deserialize reads it.
    /// </summary>
    public string Serialize()
    {
        return string.Format("{0},{1},{2}", (int)Type, Level, ExtraLevel);
    }

    public void Deserialize(string data, Vector2 cellSize)
    {
        var values = data.Split(',');
        ResetTile((TYPE)int.Parse(values[0]), int.Parse(values[1]), cellSize);
        ExtraLevel = int.Parse(values[2]);
    }

    /// <summary>
    /// Visible only inside the board's mask, while the board opens or closes.
    /// </summary>
    public void CoverMask()
    {
        SR.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
    }

    public void TakeOffMask()
    {
        SR.maskInteraction = SpriteMaskInteraction.None;
    }

    public void Couple(bool left, bool right, bool up, bool down)
    {
        Joins = new bool[] { left, right, up, down };
    }

    public void Decouple()
    {
        Joins = new bool[4];
    }

    public void Refresh()
    {
        SR.sprite = GameData.GradeSprites[Grade];
    }

    /// <summary>
    /// Shows the next building on the way to Level and returns that step's tween; null once the
    /// building on show is Level's, or the last one.
    /// </summary>
    public Tween UpgradeBuilding()
    {
        if(Type >= TYPE.E || shownLevel >= Mathf.Min(Level, LastBuilding))
        {
            return null;
        }

        shownLevel++;
        SR.sprite = GameData.GradeSprites[GameData.Buildings[shownLevel].grade];
        return DOTween.Sequence().Append(transform.DOScale(1.2f, 0.1f)).Append(transform.DOScale(1f, 0.1f));
    }

    /// <summary>
    /// A colour tile at or past the last building becomes E and keeps the excess as ExtraLevel; an
    /// E that others merged into becomes a landmark.
    /// </summary>
    public void UpgradeTile()
    {
        if(Type < TYPE.E && Level >= LastBuilding)
        {
            ExtraLevel = Level - LastBuilding;
            Level = 0;
            Type = TYPE.E;
        }
        else if(Type == TYPE.E && Level > 0)
        {
            Level = Mathf.Min(Level - 1, GameData.Landmarks.Count - 1);
            Type = TYPE.F;
        }
    }

    #endregion
}
