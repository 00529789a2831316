/*
 * Holds the game's tunable settings in a ScriptableObject asset loaded by name from Resources.
 * These cover help texts, tutorial layouts and touch limits, grade sprites, building and landmark
 * scores, tile spawn probabilities and tile drop physics. Every public member is static and goes
 * through Instance, which loads the asset on first use and falls back to a fresh instance when
 * none is found. Lists are handed out as read-only wrappers, created on first access and cached,
 * so callers can read the serialized lists but cannot add or remove entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Alpha;

[Serializable]
public class Building
{
    public int grade;
    public int point;
    public int item;
}

[Serializable]
public class Probability
{
    public int section = 100;
    public int[] colorProbability = new int[] { 34, 33, 33, 0 };
    public int[] levelProbability = new int[] { 100, 0, 0, 0, 0, 0, 0, 0, 0 };
}

public class GameData : ScriptableObject
{
    const string assetName = "GameData";
    const string path = "Resources";
    const string extension = ".asset";

    /// <summary>
    /// Cached asset; set on the first Instance access and reused after that.
    /// </summary>
    static GameData instance;

    [Header("게임 시드 번호")]
    [SerializeField]
    private int seed;

    [Header("쉬운 게임 번호")]
    [SerializeField]
    private List<int> easySeeds;

    [Header("도움말 텍스트")]
    [SerializeField]
    private string startMessage;
    [SerializeField]
    private string landmarkableMessage;
    [SerializeField]
    private string crisisMessage;
    [SerializeField]
    private string madeLv10Message;
    [SerializeField]
    private string landmarkedMessage;
    [SerializeField]
    private string mergeLv10Message;
    [SerializeField]
    private string destroyMessage;
    [SerializeField]
    private string tutorialEndMessage;
    [SerializeField]
    private string itemMessage;

    [Header("튜토리얼 게임 시드 번호")]
    [SerializeField]
    private int tutorialSeed;

    [Header("튜토리얼 레벨")]
    [SerializeField]
    private List<TutorialTile> tutorialTiles;

    [Header("튜토리얼 단계별 입력 허용 좌표")]
    [SerializeField]
    private List<TutorialStep> tutorialSteps;

    [Header("등급 이미지")]
    [SerializeField]
    private List<Sprite> gradeSprites;

    [Header("도시 등급별 머지 횟수")]
    [SerializeField]
    private List<int> cityGrades;

    [Header("기본 건물 정보 (등급, 점수)")]
    [SerializeField]
    private List<Building> buildings;

    [Header("랜드마크 건물 정보 (등급, 점수)")]
    [SerializeField]
    private List<Building> landmarks;

    [Header("구간별 타일 생성 확률 테이블")]
    [SerializeField]
    private List<Probability> probabilities;

    /// <summary>
    /// Read-only views over the serialized lists above; each stays null until its property is first
    /// read.
    /// </summary>
    ReadOnlyCollection<int> _easySeeds;
    ReadOnlyCollection<Sprite> _gradeSprites;
    ReadOnlyCollection<int> _cityGrades;
    ReadOnlyCollection<Building> _buildings;
    ReadOnlyCollection<Building> _landmarks;
    ReadOnlyCollection<Probability> _probabilities;
    ReadOnlyCollection<TutorialTile> _tutorialTiles;
    ReadOnlyCollection<TutorialStep> _tutorialSteps;

    [Header("타일 낙하 정보")]
    [SerializeField]
    [Range(0.0f, 100.0f)]
    float startDropSpeed = 20.0f;
    [SerializeField]
    [Range(1.0f, 100.0f)]
    float acceleration = 30.0f;
    [SerializeField]
    [Range(0.1f, 0.9f)]
    float bounceRate = 0.1f;
    [SerializeField]
    [Range(1.0f, 10.0f)]
    float bounceThreshold = 5.0f;

    [Header("기본 건물 초과 레벨당 점수")]
    [SerializeField]
    int extraLevelPoint = 320;

    public static GameData Instance
    {
        get
        {
            if (instance == null)
            {
                // Loads by name alone, so the asset has to be named GameData and sit at the root
                // of a Resources folder.
                instance = Resources.Load<GameData>(assetName);
                if (instance == null)
                {
                    // With no asset found, a blank instance is used, so only the field
                    // initializers in this class supply values.
                    instance = CreateInstance<GameData>();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Returns -1 without reading the serialized seed field.
    /// </summary>
    public static int Seed { get { return -1; } }
    public static string StartMessage { get { return Instance.startMessage; } }
    public static string LandmarkableMessage { get { return Instance.landmarkableMessage; } }
    public static string CrisisMessage { get { return Instance.crisisMessage; } }
    public static string MadeLv10Message { get { return Instance.madeLv10Message; } }
    public static string LandmarkedMessage { get { return Instance.landmarkedMessage; } }
    public static string MergeLv10Message { get { return Instance.mergeLv10Message; } }
    public static string DestroyMessage { get { return Instance.destroyMessage; } }
    public static string TutorialEndMessage { get { return Instance.tutorialEndMessage; } }
    public static string ItemMessage { get { return Instance.itemMessage; } }

    public static float StartDropSpeed { get { return Instance._StartDropSpeed; } }
    public static float Acceleration { get { return Instance._Acceleration; } }
    public static float BounceRate { get { return Instance._BounceRate; } }
    public static float BounceThreshold { get { return Instance._BounceThreshold; } }
    public static int ExtraLevelPoint { get { return Instance._ExtraLevelPoint; } }

    public static int TutorialSeed { get { return Instance._TutorialSeed; } }
    public static ReadOnlyCollection<int> EasySeeds { get { return Instance._EasySeeds; } }
    public static ReadOnlyCollection<TutorialTile> TutorialTiles { get { return Instance._TutorialTiles; } }
    public static ReadOnlyCollection<TutorialStep> TutorialSteps { get { return Instance._TutorialSteps; } }

    public static ReadOnlyCollection<Sprite> GradeSprites { get { return Instance._GradeSprites; } }
    public static ReadOnlyCollection<int> CityGrades { get { return Instance._CityGrades; } }
    public static ReadOnlyCollection<Building> Buildings { get { return Instance._Buildings; } }
    public static ReadOnlyCollection<Building> Landmarks { get { return Instance._Landmarks; } }
    public static ReadOnlyCollection<Probability> Probabilities { get { return Instance._Probabilities; } }

    int _Seed { get { return seed; } }
    float _StartDropSpeed { get { return startDropSpeed; } }
    float _Acceleration { get { return acceleration; } }
    float _BounceRate { get { return bounceRate; } }
    float _BounceThreshold { get { return bounceThreshold; } }
    int _ExtraLevelPoint { get { return extraLevelPoint; } }

    int _TutorialSeed { get { return tutorialSeed; } }
    ReadOnlyCollection<int> _EasySeeds
    {
        get
        {
            if (_easySeeds == null)
            {
                // AsReadOnly wraps the list instead of copying it, so later edits to the
                // serialized list show through the cached view.
                _easySeeds = easySeeds.AsReadOnly();
            }
            return _easySeeds;
        }
    }
    ReadOnlyCollection<TutorialTile> _TutorialTiles
    {
        get
        {
            if (_tutorialTiles == null)
            {
                _tutorialTiles = tutorialTiles.AsReadOnly();
            }
            return _tutorialTiles;
        }
    }
    ReadOnlyCollection<TutorialStep> _TutorialSteps
    {
        get
        {
            if (_tutorialSteps == null)
            {
                _tutorialSteps = tutorialSteps.AsReadOnly();
            }
            return _tutorialSteps;
        }
    }

    ReadOnlyCollection<Sprite> _GradeSprites
    {
        get
        {
            if (_gradeSprites == null)
            {
                _gradeSprites = gradeSprites.AsReadOnly();
            }
            return _gradeSprites;
        }
    }

    ReadOnlyCollection<int> _CityGrades
    {
        get
        {
            if (_cityGrades == null)
            {
                _cityGrades = cityGrades.AsReadOnly();
            }
            return _cityGrades;
        }
    }

    ReadOnlyCollection<Building> _Buildings
    {
        get
        {
            if (_buildings == null)
            {
                _buildings = buildings.AsReadOnly();
            }
            return _buildings;
        }
    }

    ReadOnlyCollection<Building> _Landmarks
    {
        get
        {
            if (_landmarks == null)
            {
                _landmarks = landmarks.AsReadOnly();
            }
            return _landmarks;
        }
    }

    ReadOnlyCollection<Probability> _Probabilities
    {
        get
        {
            if (_probabilities == null)
            {
                _probabilities = probabilities.AsReadOnly();
            }
            return _probabilities;
        }
    }

    public static bool IsSuitableTutorialTouch(int stepIndex, Point point)
    {
        return Instance._IsSuitableTutorialTouch(stepIndex, point);
    }

    public static int GetGradeByIndex(int index)
    {
        return Instance._GetGradeByIndex(index);
    }

    /// <summary>
    /// Returns the position of the first building whose grade equals index; grades 1, 2, 3 with
    /// index 2 give 1. With no match the loop ends on the last position, so index 9 there gives 2,
    /// and an empty list gives 0.
    /// </summary>
    int _GetGradeByIndex(int index)
    {
        int grade = 0;
        for (int i = 0; i < buildings.Count; i++)
        {
            grade = i;
            if (buildings[i].grade == index)
            {
                break;
            }
        }
        return grade;
    }

    bool _IsSuitableTutorialTouch(int stepIndex, Point point)
    {
        // Steps beyond the configured list put no limit on touches, so input is allowed anywhere
        // once the tutorial steps run out.
        if (stepIndex > TutorialSteps.Count - 1)
        {
            return true;
        }
        // Within the tutorial, only the points listed for the current step are accepted.
        return TutorialSteps[stepIndex].points.Contains(point);
    }
}
