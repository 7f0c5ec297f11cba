using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Lives in each level scene: spawns the player, counts the creatures, keeps the round's loot and events.
public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance;

    public float CameraDistance;    // added to the camera's distance from the player
    public float CameraRotation;    // degrees the camera is turned about the vertical
    public float TimeScale = 1f;    // the level's speed, set back after a slow motion

    private string _LocationName;
    private int _FloorNumber;
    private GameManager.LocationInfo _CurLocation;
    private List<Creature> _Creatures = new List<Creature>();
    private List<Item> _CollectedLoot = new List<Item>();
    private List<string> _CompleteEvents = new List<string>();
    private GameObject _Decorations;
    private bool _LevelLoaded;

    public GameManager.LocationInfo CurLocation
    {
        get { return _CurLocation; }
    }

    public bool IsBossFloor
    {
        get { return _CurLocation.BossFloors.Contains(_FloorNumber - 1); }
    }

    public List<Item> CollectedLoot
    {
        get { return _CollectedLoot; }
    }

    public List<string> CompleteEvents
    {
        get { return _CompleteEvents; }
    }

    public GameObject Decorations
    {
        get { return _Decorations; }
    }

    public bool LevelLoaded
    {
        get { return _LevelLoaded; }
    }

    public Dictionary<string, object> LoactionDataForStatistics
    {
        get
        {
            return new Dictionary<string, object>
            {
                { "location", _LocationName },
                { "floor", _FloorNumber },
                { "mode", GameData.Difficulty.ToString() },
            };
        }
    }

    private void Awake()
    {
        Instance = this;

        // "DungeonPart03" is the third floor of Dungeon; a one-floor location's level has the location's name.
        string levelName = Application.loadedLevelName;
        int part = levelName.IndexOf("Part");
        _LocationName = part != -1 ? levelName.Substring(0, part) : levelName;
        _FloorNumber = part != -1 ? int.Parse(levelName.Substring(part + 4)) : 1;
        _CurLocation = GameManager.Instance.Locations[_LocationName];
        _Decorations = GameObject.Find("Decorations");

        Transform start = GameObject.Find("PlayerStart").transform;
        Object prefab = Resources.Load("Characters/Player");
        Object player = Multiplayer.IsActive
            ? Network.Instantiate(prefab, start.position, start.rotation, 0)
            : Instantiate(prefab, start.position, start.rotation);
        Player.Instance = ((GameObject)player).GetComponent<Player>();
    }

    private IEnumerator Start()
    {
        yield return null; // every object of the scene has started

        _LevelLoaded = true;
        Loading.LevelLoaded();
        if (Tutorial.Active)
        {
            Tutorial.SendMessage(TutorialMessage.LevelLoaded);
        }
    }

    public string GetLocationName()
    {
        return _LocationName;
    }

    public int GetFloorNumber()
    {
        return _FloorNumber;
    }

    // The floor's level within all floors (1-27), as the items' levels count.
    private int GetFloorLevel()
    {
        return (_CurLocation.Difficulty - 1) * GameManager.FloorsPerLocation + _FloorNumber;
    }

    // Hard doubles and Hell quadruples it (the menu's 200 % and 400 % gold); the tutorial stays as it is.
    public int GetCreaturesLevel()
    {
        int mode = _CurLocation.TutorialLocation ? 0 : (int)GameData.Difficulty;
        return GetFloorLevel() << mode;
    }

    // Items up to this level drop; each harder mode lets one level more drop.
    public int GetLootLevel()
    {
        int mode = _CurLocation.TutorialLocation ? 0 : (int)GameData.Difficulty;
        return GetFloorLevel() + mode;
    }

    public float GetTimeScale()
    {
        return TimeScale;
    }

    public void AddCreature(Creature creature)
    {
        _Creatures.Add(creature);
    }

    public void DeathCreature(Creature creature)
    {
        _Creatures.Remove(creature);
    }

    public List<Creature> GetCreatures()
    {
        return _Creatures;
    }

    public int GetCreaturesCount()
    {
        return _Creatures.Count;
    }

    // Keeps the collected coins, badges and items and the events that happened.
    public void CompleteLevel()
    {
        int coins = 0;
        int badges = 0;
        foreach (Item item in _CollectedLoot)
        {
            if (item.Name == Item.NameCollectedCoins)
            {
                coins += item.Count;
            }
            else if (item.Name == Item.NameCollectedBadges)
            {
                badges += item.Count;
            }
            else
            {
                Item.AddInventoryItem(item.Name, Mathf.Max(item.Count, 1));
            }
        }

        GameData.ModifyMoney(coins, badges, "Loot " + _LocationName + " " + _FloorNumber);
        foreach (string eventName in _CompleteEvents)
        {
            GameData.ProcessEvent(eventName);
        }
        GameData.Save();
    }

    public void FailLevel()
    {
        _CollectedLoot.Clear();
        _CompleteEvents.Clear();
    }
}
