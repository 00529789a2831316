/*
 * Keeps one unlocked flag per building grade and stores the flags in PlayerPrefs as an encrypted
 * string of '1' and '0' characters. The flags load on first use, change in memory through
 * UpdateBuilding and are written only by Save.
 */
using System.Collections.Generic;
using UnityEngine;
using Alpha;

public static class BuildingRecord 
{
    #region CDTR
    static BuildingRecord()
    {
        buildingRecords = new List<bool>();

        var data = PlayerPrefs.GetString("BUILDING_RECORD", string.Empty);
        buildingRecords.Clear();
        // A saved string shorter than the grade count is padded with false, so an added grade
        // starts locked.
        if(data.Length > 0)
        {
            data = APCryptography.Decrypt(data);
            for(int i = 0; i < data.Length; i++)
            {
                buildingRecords.Add(data[i] == '1');
            }
            for(int i = buildingRecords.Count; i < GameData.GradeSprites.Count; i++)
            {
                buildingRecords.Add(false);
            }
        }
        else
        {
            for(int i = 0; i < GameData.GradeSprites.Count; i++)
            {
                buildingRecords.Add(false);
            }
        }
    }
    #endregion

	#region Fields
    static private List<bool> buildingRecords;
    #endregion

    #region Properties
    static public System.Collections.ObjectModel.ReadOnlyCollection<bool> Records
    {
        get 
        {
            // Callers get a read-only view and change flags only through UpdateBuilding.
            return buildingRecords.AsReadOnly();
        }
    }
	#endregion

	#region Methods
    static public void UpdateBuilding(int index)
    {
        buildingRecords[index] = true;
    }

    static public void Save(bool immediately = false)
    {
        var data = string.Empty;
        for(int i = 0; i < buildingRecords.Count; i++)
        {
            data += buildingRecords[i] ? "1" : "0";
        }

        PlayerPrefs.SetString("BUILDING_RECORD", APCryptography.Encrypt(data));

        // Without immediately, the value waits in PlayerPrefs until it is next saved.
        if(immediately)
        {
            PlayerPrefs.Save();
        }
    }
	#endregion
}
