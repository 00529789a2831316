/*
 * Serializable tutorial layout types edited through GameData: preset tiles and per-step settings.
 */
using System;
using System.Collections.Generic;
using Alpha;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class TutorialTile
{
    public int row;
    public int col;
    public int level;
    public int color;

    /// <summary>
    /// The color field is cast straight to Tile.TYPE, so its integer has to match that enum's
    /// values.
    /// </summary>
    public Tile.TYPE Type { get { return (Tile.TYPE)color; } }
    public int Level { get { return level; } }
}

[Serializable]
public class TutorialStep
{
    public int addTilesCount;
    public Point position;
    public int[] tileLevels;
    public int[] tileColors;
    /// <summary>
    /// Coordinates accepted as touches during this step, checked by
    /// GameData.IsSuitableTutorialTouch.
    /// </summary>
    public List<Point> points;
    public TutorialTile[] tiles;
    public bool upMode;
    public string helpMessage;
    public string arrangeMessage;
    public bool again;
    public bool next;
    public UnityEvent action;
}
