using System.Collections.Generic;
using UnityEngine;

public enum DifficultyMode
{
    Normal,
    Hard,
    Hell,
}

// Lives for the whole game (made on first use): reads the data and starts the menu and the levels.
public class GameManager : MonoBehaviour
{
    public class LocationInfo
    {
        public string Name;
        public int FloorsCount;
        public List<int> BossFloors;    // floor indexes from 0
        public int Difficulty;          // 1-3: the level band of its creatures and items
        public bool TutorialLocation;
        public LocationInfo Previous;   // the location to complete before this one opens

        public bool Opened
        {
            get { return Previous == null || GameData.GetLocationProgress(Previous.Name).Length >= Previous.FloorsCount; }
        }
    }

    public const int FloorsPerLocation = 9;

    // Floors completed in all locations + 1; items above it are locked.
    public static int GameLevel;

    private static GameManager _Instance;
    private static readonly string[] _LocationKeys = { "Dungeon", "Mountain", "Forest" };

    // 1 is the new balance of experience.
    public int BalanceType = 1;

    private bool _DataInitialized;
    private Dictionary<string, LocationInfo> _Locations = new Dictionary<string, LocationInfo>();

    public static GameManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                new GameObject("GameManager").AddComponent<GameManager>();
            }
            return _Instance;
        }
    }

    public Dictionary<string, LocationInfo> Locations
    {
        get { return _Locations; }
    }

    // The locations in their order of opening.
    public string[] LocationKeys
    {
        get { return _LocationKeys; }
    }

    private void Awake()
    {
        _Instance = this;
        DontDestroyOnLoad(gameObject);

        _Locations.Add("Tutorial", new LocationInfo { Name = "Tutorial", FloorsCount = 1, BossFloors = new List<int>(), Difficulty = 1, TutorialLocation = true });
        LocationInfo previous = null;
        for (int i = 0; i < _LocationKeys.Length; i++)
        {
            LocationInfo info = new LocationInfo { Name = _LocationKeys[i], FloorsCount = FloorsPerLocation, BossFloors = new List<int> { 2, 5, 8 }, Difficulty = i + 1, Previous = previous };
            _Locations.Add(info.Name, info);
            previous = info;
        }

        gameObject.AddComponent<DataParser>();
        // On the first start GameData makes this manager while it sets itself up (Version is set last);
        // the inventory is then read once it is done, at Start.
        if (GameData.Version == GameData.RealVersion)
        {
            InitializeData();
        }
    }

    private void Start()
    {
        if (!_DataInitialized)
        {
            InitializeData();
        }
    }

    private void InitializeData()
    {
        _DataInitialized = true;
        GameData.Initialize();
    }

    public void StartMainMenu()
    {
        Loading.LoadLevel("MainMenu");
    }

    public void StartNewGame(string levelName)
    {
        Loading.LoadLevel(levelName);
    }
}
