/*
 * Stores the total play count in PlayerPrefs, reading 0 when it has never been saved.
 */
using UnityEngine;

namespace Alpha
{
    public static class Statistics
    {
        public static int TotalPlayCount
        {
            get { return PlayerPrefs.GetInt("TOTAL_PLAY_COUNT", 0); }
            set { PlayerPrefs.SetInt("TOTAL_PLAY_COUNT", value); }
        }
    }
}
