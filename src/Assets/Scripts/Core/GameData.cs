/*
 * Keeps the player's save data and progress in static fields and persists them through
 * PlayerPrefsObscured. The static constructor loads every private static field by reflection, then
 * resets to starting values when the stored version is older than RealVersion. Each public setter
 * writes its value through SaveValue, which stores a list as a size key plus one key per element.
 * Location progress lives in parallel name and progress lists, and one-off or counted events live
 * in their own lists. Writes are flushed to storage only when Save runs, which this class does
 * after a currency change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using CodeStage.AntiCheat;

public static class GameData {
	
	/// <summary>
	/// Starting items, each written as the item name, a '|', then optional flags and a closing '|';
	/// Initialize reads the text before the first '|' as the prototype name.
	/// </summary>
	public static List<string> BaseInventory = new List<string> {
		"Simple Sword|eq|",
		"Health Potion|cnt=3|",
		"Rage Potion|cnt=3|",
	};
	
	/// <summary>
	/// A stored Version below this number makes InitializeValues wipe all saved keys and write
	/// fresh defaults, so raising it resets every existing save.
	/// </summary>
	public const int RealVersion = 23;
	private static int _Version = 0;
	private static List<string> _Inventory = new List<string>();
	private static List<string> _BadItems = new List<string>();
	private static string _PlayerCharacter = "HumanFemale";
	private static int _Experience = 0;
	private static int _Level = 0;
	private static int _DashLevel = 0;
	private static int _ChargeLevel = 0;
	private static int _DodgeLevel = 0;
	private static int _Coins = 0;
	private static int _Badges = 0;
	
	/// <summary>
	/// Holds one flag per quest; InitializeValues pads it with false entries up to
	/// GameStats.Quest.Count.
	/// </summary>
	private static List<bool> _RewardTaken = new List<bool>();
	
	/// <summary>
	/// Static field initializers have already run at this point, so LoadValues can read each
	/// field's current value to learn its type and, for bools, its default.
	/// </summary>
	static GameData() {
		PlayerPrefsObscured.SetNewCryptoKey("CRYPTO_KEY_PLACEHOLDER");
		InitializeValues();
	}
	
	/// <summary>
	/// Parses the stored install string on every read; it is written only when InitializeValues
	/// resets the save.
	/// </summary>
	public static System.DateTime InstallTime { get { return Utils.StringToDateTime(_InstallTime); } }
	
	private static int _Difficulty = 0;
	/// <summary>
	/// The enum is stored as its int value under the key "Difficulty".
	/// </summary>
	public static DifficultyMode Difficulty {
		get { return (DifficultyMode)_Difficulty; }
		set { _Difficulty = (int)value; SaveValue("Difficulty", _Difficulty); }
	}
	
	public static int Version {
		get { return _Version; }
		set { _Version = value; SaveValue("Version", value); }
	}
	/// <summary>
	/// The getter returns the live list, so adding to it changes memory only; assigning the
	/// property is what writes the list to storage.
	/// </summary>
	public static List<string> Inventory {
		get { return _Inventory; }
		set { _Inventory = value; SaveValue("Inventory", value); }
	}
	public static List<string> BadItems {
		get { return _BadItems; }
		set { _BadItems = value; SaveValue("BadItems", value); }
	}
	public static string PlayerCharacter {
		get { return _PlayerCharacter; }
		set { _PlayerCharacter = value; SaveValue("PlayerCharacter", value); }
	}
	public static int Experience {
		get { return _Experience; }
		set { _Experience = value; SaveValue("Experience", value); }
	}
	public static int Level {
		get { return _Level; }
		set { _Level = value; SaveValue("Level", value); }
	}
	public static int DashLevel {
		get { return _DashLevel; }
		set { _DashLevel = value; SaveValue("DashLevel", value); }
	}
	public static int ChargeLevel {
		get { return _ChargeLevel; }
		set { _ChargeLevel = value; SaveValue("ChargeLevel", value); }
	}
	public static int DodgeLevel {
		get { return _DodgeLevel; }
		set { _DodgeLevel = value; SaveValue("DodgeLevel", value); }
	}
	/// <summary>
	/// Read-only; ModifyMoney is the only way the balances change, so that each change is saved and
	/// reported.
	/// </summary>
	public static int Coins { get { return _Coins; } }
	public static int Badges { get { return _Badges; } }
	public static List<bool> RewardTaken {
		get { return _RewardTaken; }
		set { _RewardTaken = value; SaveValue("RewardTaken", value); }
	}
	
	private static int _Scores = 0;
	private static int _Hits = 0;
	private static int _Kills = 0;
	private static int _ZombyKills = 0;
	private static int _OrkKills = 0;
	private static int _Combos = 0;
	private static int _Fatality = 0;
	private static int _HPCollected = 0;
	private static int _FuryCollected = 0;
	private static int _FuryAttacks = 0;
	private static int _Deaths = 0;
	private static int _WeaponPurchases = 0;
	private static int _ArmorPurchases = 0;
	private static int _WeaponUpgrades = 0;
	private static int _ArmorUpgrades = 0;
	private static int _WeaponFullUpgrades = 0;
	private static int _ArmorFullUpgrades = 0;
	
	public static int Scores { get { return _Scores; } set { _Scores = value; SaveValue("Scores", value); } }
	public static int Hits { get { return _Hits; } set { _Hits = value; SaveValue("Hits", value); } }
	public static int Kills { get { return _Kills; } set { _Kills = value; SaveValue("Kills", value); } }
	public static int ZombyKills { get { return _ZombyKills; } set { _ZombyKills = value; SaveValue("ZombyKills", value); } }
	public static int OrkKills { get { return _OrkKills; } set { _OrkKills = value; SaveValue("OrkKills", value); } }
	public static int Combos { get { return _Combos; } set { _Combos = value; SaveValue("Combos", value); } }
	public static int Fatality { get { return _Fatality; } set { _Fatality = value; SaveValue("Fatality", value); } }
	public static int HPCollected { get { return _HPCollected; } set { _HPCollected = value; SaveValue("HPCollected", value); } }
	public static int FuryCollected { get { return _FuryCollected; } set { _FuryCollected = value; SaveValue("FuryCollected", value); } }
	public static int FuryAttacks { get { return _FuryAttacks; } set { _FuryAttacks = value; SaveValue("FuryAttacks", value); } }
	public static int Deaths { get { return _Deaths; } set { _Deaths = value; SaveValue("Deaths", value); } }
	public static int WeaponPurchases { get { return _WeaponPurchases; } set { _WeaponPurchases = value; SaveValue("WeaponPurchases", value); } }
	public static int ArmorPurchases { get { return _ArmorPurchases; } set { _ArmorPurchases = value; SaveValue("ArmorPurchases", value); } }
	public static int WeaponUpgrades { get { return _WeaponUpgrades; } set { _WeaponUpgrades = value; SaveValue("WeaponUpgrades", value); } }
	public static int ArmorUpgrades { get { return _ArmorUpgrades; } set { _ArmorUpgrades = value; SaveValue("ArmorUpgrades", value); } }
	public static int WeaponFullUpgrades { get { return _WeaponFullUpgrades; } set { _WeaponFullUpgrades = value; SaveValue("WeaponFullUpgrades", value); } }
	public static int ArmorFullUpgrades { get { return _ArmorFullUpgrades; } set { _ArmorFullUpgrades = value; SaveValue("ArmorFullUpgrades", value); } }
	
	private static bool _Notification = true;
	public static bool Notification {
		get { return _Notification; }
		set { _Notification = value; SaveValue("Notification", value); }
	}
	
	private static List<string> _LocationNames = new List<string>();
	private static List<string> _LocationProgress = new List<string>();
	private static List<string> _LocationDailyNames = new List<string>();
	private static List<string> _LocationDailyProgress = new List<string>();
	private static List<string> _LocationDailyTime = new List<string>();
	private static List<int> _LocationDailyDay = new List<int>();
	
	private static List<string> _EventHappens = new List<string>();
	private static List<string> _CountedEventNames = new List<string>();
	private static List<int> _CountedEventValues = new List<int>();
	
	private static string _InstallTime = string.Empty;
	private static int _PromoActionIndex = 0;
	private static string _PromoActionStartTime = string.Empty;
	public static int PromoActionIndex {
		get { return _PromoActionIndex; }
		set { _PromoActionIndex = value; SaveValue("PromoActionIndex", value); }
	}
	public static string PromoActionStartTime {
		get { return _PromoActionStartTime; }
		set { _PromoActionStartTime = value; SaveValue("PromoActionStartTime", value); }
	}
	
	public static float RageAutoRegenerationPerSecond() {
		return 1f;
	}
	
	/// <summary>
	/// With BalanceType 1 the requirement grows with level squared, otherwise with level cubed,
	/// because 50 * level * 40 / 100 always equals 20 * level. For level 3 that gives 60 * 3 = 180
	/// or 60 * 9 = 540, and for level 1 both give 20.
	/// </summary>
	public static int ExperienceForLevel(int level) {
		if (GameManager.Instance.BalanceType == 1) {		// new balans
			return 50 * level * 40 / 100 * level;
		} else {
			return 50 * level * 40 / 100 * (int)Mathf.Pow(level, 2);
		}
	}
	public static int PlayerHealth { get { return Level * 100; } }
	public static int PlayerDamage { get { return Level *   0; } }
	public static int PlayerDefence { get { return Level *   1; } }
	
	/// <summary>
	/// Location names and progress strings are parallel lists that share an index; an unknown
	/// location yields an empty string.
	/// </summary>
	public static string GetLocationProgress(string locationName) {
		int index = _LocationNames.FindIndex(s => s == locationName);
		return index != -1 ? _LocationProgress[index] : string.Empty;
	}
	public static string GetLocationDailyProgress(string locationName) {
		var index = _LocationDailyNames.FindIndex(s => s == locationName);
		return index != -1 ? _LocationDailyProgress[index] : string.Empty;
	}
	
	/// <summary>
	/// After storing the floor result, GameLevel is recomputed from the three main locations; the
	/// return value is false on every path.
	/// </summary>
	public static bool SetLocationProgress(string locationName, int floorNumber, int floorRate) {
		SetLocationProgressInternal(false, locationName, floorNumber, floorRate);
		
		var func = new System.Func<string, string>(GetLocationProgress);
		// The level is one plus the total number of floor digits stored, so Dungeon "31" with the
		// others empty gives 3.
		GameManager.GameLevel = func("Dungeon").Length + func("Mountain").Length + func("Forest").Length + 1;
		
		return false;
	}
	/// <summary>
	/// The daily flag only decides which pair of lists, which storage keys and which lookup are
	/// used; the update logic is the same for both.
	/// </summary>
	private static void SetLocationProgressInternal(bool daily, string locationName, int floorNumber, int floorRate) {
		var locationNames = !daily ? _LocationNames : _LocationDailyNames;
		var locationProgress = !daily ? _LocationProgress : _LocationDailyProgress;
		var locationNamesName = !daily ? "LocationNames" : "LocationDailyNames";
		var locationProgressName = !daily ? "LocationProgress" : "LocationDailyProgress";
		
		var func1 = new System.Func<string, string>(GetLocationProgress);
		var func2 = new System.Func<string, string>(GetLocationDailyProgress);
		var func = !daily ? func1 : func2;
		
		// floorNumber is 1-based; 0 or less gives a negative index, and Remove then throws
		// ArgumentOutOfRangeException.
		int index = floorNumber - 1;
		string progress = func(locationName);
		while (index >= progress.Length) progress += "0";
		// The string is padded with '0' up to the floor, then the digit there is replaced: "12"
		// with floor 4 and rate 3 becomes "1200", then "1203". This keeps one character per floor
		// for rates 0 to 9.
		progress = progress.Remove(index, 1);
		progress = progress.Insert(index, string.Empty + floorRate);
		
		// A known location is updated in place; a new one is appended to both lists at the same
		// index.
		int number = locationNames.FindIndex(n => n == locationName);
		if (number != -1) {
			locationProgress[number] = progress;
		} else {
			locationNames.Add(locationName);
			locationProgress.Add(progress);
			
			// The names list is written only when it grows, but the progress list is written on
			// every call because an existing entry may have changed.
			SaveValue(locationNamesName, locationNames);
		}
		
		SaveValue(locationProgressName, locationProgress);
	}
	
	/// <summary>
	/// Each non-zero amount is added to its balance, saved, and reported to AppMetr with the reason
	/// as item_id; negative amounts subtract.
	/// </summary>
	public static void ModifyMoney(int coins, int badges, string reason) {
		if (coins != 0) {
			_Coins += coins;
			SaveValue("Coins", _Coins);

			System.Collections.Generic.Dictionary<string, object> q = new System.Collections.Generic.Dictionary<string, object>();
			q["item_id"] = reason;
			q["value"] = coins;

			AppMetr.TrackEvent("soft_currency", q);
		}
		if (badges != 0) {
			_Badges += badges;
			SaveValue("Badges", _Badges);

			System.Collections.Generic.Dictionary<string, object> q = new System.Collections.Generic.Dictionary<string, object>();
			q["item_id"] = reason;
			q["value"] = badges;

			AppMetr.TrackEvent("hard_currency", q);
		}
		// Storage is flushed only when some balance actually changed.
		if (coins != 0 || badges != 0) Save();
	}
	
	public static bool CheckEvent(string eventName) {
		return _EventHappens.Contains(eventName);
	}
	/// <summary>
	/// Records an event name once and returns true only on the first call for that name.
	/// </summary>
	public static bool ProcessEvent(string eventName) {
		if (!_EventHappens.Contains(eventName)) {
			_EventHappens.Add(eventName);
			SaveValue("EventHappens", _EventHappens);
			
			return true;
		}
		return false;
	}
	/// <summary>
	/// The first call stores value as the starting count, and later calls add to it; passing 0
	/// reads the count without saving. For example ("x", 2) returns 2, then ("x", 0) returns 2,
	/// then ("x", 3) returns 5.
	/// </summary>
	public static int ProcessCountedEvent(string eventName, int value) {
		int index = _CountedEventNames.FindIndex(s => s == eventName);
		if (index == -1) {
			_CountedEventNames.Add(eventName);
			_CountedEventValues.Add(value);
			
			SaveValue("CountedEventNames", _CountedEventNames);
			SaveValue("CountedEventValues", _CountedEventValues);
			
			index = _CountedEventNames.Count - 1;
		} else if (value != 0) {
			_CountedEventValues[index] += value;
			SaveValue("CountedEventValues", _CountedEventValues);
		}
		return _CountedEventValues[index];
	}
	
	/// <summary>
	/// Rebuilds the inventory before handing it to Item.LoadInventory; items without a known
	/// prototype are moved to BadItems rather than dropped.
	/// </summary>
	public static void Initialize() {
		// Items set aside on an earlier run are checked again, so they come back once their
		// prototype exists.
		Inventory.AddRange(BadItems); BadItems.Clear();
		for (int i = 0; i < Inventory.Count; i++) {
			var itemName = Inventory[i];
			if (itemName.Contains("Barberian")) {
				itemName = itemName.Replace("Barberian", "Barbarian");
				Inventory[i] = itemName;
			}
			// An entry with no '|' is used whole as the prototype name.
			var pr = itemName.IndexOf('|');
			var name = pr != -1 ? itemName.Substring(0, pr) : itemName;
			if (Item.GetPrototype(name) == null) {
				BadItems.Add(Inventory[i]);
				// RemoveAt shifts the later entries down, so the index is stepped back to avoid
				// skipping the next item.
				Inventory.RemoveAt(i); 
				i--;
			}
		}
		// Assigning each list to itself runs its setter, which writes both changed lists to
		// storage.
		BadItems = BadItems; Inventory = Inventory;
		
		Item.LoadInventory(Inventory);
	}
	
	private static void InitializeValues() {
		LoadValues();
		
		// A fresh install loads Version 0, so it takes this path as well as older saves do.
		if (Version < RealVersion) {
			PlayerPrefsObscured.DeleteAll();
			
			_InstallTime = Utils.DateTimeToString(System.DateTime.Now);
			SaveValue("InstallTime", _InstallTime);
			
			Level = 1;
			Experience = ExperienceForLevel(Level);
			PlayerCharacter = "HumanFemale";
			Notification = true;
			// Balances are zeroed first so the starting grant leaves exactly 100 coins and 15
			// badges, sent to analytics with the reason "Initial".
			_Coins = _Badges = 0;
			ModifyMoney(100, 15, "Initial");
			
			_Inventory.Clear();
			_Inventory.AddRange(BaseInventory);
			Inventory = _Inventory;
			
			Version = RealVersion;
		}
		// Padding changes only the in-memory list; the flags reach storage the next time
		// RewardTaken is assigned.
		if (RewardTaken.Count < GameStats.Quest.Count) RewardTaken.AddRange(new bool[GameStats.Quest.Count - RewardTaken.Count]);
		
		var func = new System.Func<string, string>(GetLocationProgress);
		GameManager.GameLevel = func("Dungeon").Length + func("Mountain").Length + func("Forest").Length + 1;
	}
	
	/// <summary>
	/// With reinitialize set, the loaded values are compared against RealVersion again, and a
	/// stored version below it brings back the defaults.
	/// </summary>
	public static void DeleteAll(bool reinitialize) {
		PlayerPrefsObscured.DeleteAll();
		
		if (reinitialize) InitializeValues();
	}
	public static void Save() {
		PlayerPrefsObscured.Save();
	}
	
	/// <summary>
	/// Lists are stored element by element, and single values are stored directly.
	/// </summary>
	private static void SaveValue(string name, object value) {
		if (value is IList) SaveFields(name, value as IList);
		else SaveField(name, value);
	}
	private static void SaveFields(string name, IList values) {
		// "Inventory" with three entries is stored as InventorySize = 3 and Inventory0 to
		// Inventory2. Loading reads only Size entries, so keys left over from a longer list are
		// ignored.
		PlayerPrefsObscured.SetInt(name + "Size", values.Count);
		for (int i = 0; i < values.Count; i++) SaveField(name + i, values[i]);
	}
	/// <summary>
	/// Bools are stored as ints 1 and 0; any other type is logged and not stored.
	/// </summary>
	private static void SaveField(string name, object value) {
		if (value is string) PlayerPrefsObscured.SetString(name, value as string); else
		if (value is   int) PlayerPrefsObscured.SetInt(name, (int)value); else
		if (value is float) PlayerPrefsObscured.SetFloat(name, (float)value); else
		if (value is  bool) PlayerPrefsObscured.SetInt(name, (bool)value ? 1 : 0); 
		else Debug.Log("Wrong type '"+name+"' for save!");
	}
	
	/// <summary>
	/// Every private static field is loaded, using its name without the first character as the key,
	/// so "_Coins" reads "Coins". Each field must keep the key its property saves under.
	/// </summary>
	private static void LoadValues() {
		var type = typeof(GameData);
		var fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Static);
		foreach (var field in fields) {
			var value = field.GetValue(null);
			var name = field.Name.Substring(1, field.Name.Length - 1);
			// A list field is cleared and refilled in place, so the list object stays the same.
			if (value is IList) LoadFields(name, value as IList);
			else if (value is string) field.SetValue(null, PlayerPrefsObscured.GetString(name, string.Empty));
			else if (value is int) field.SetValue(null, PlayerPrefsObscured.GetInt(name, 0));
			else if (value is float) field.SetValue(null, PlayerPrefsObscured.GetFloat(name, 0f));
			else if (value is bool) field.SetValue(null, PlayerPrefsObscured.GetInt(name, (bool)value ? 1 : 0) != 0);
			else Debug.Log("Wrong type '"+name+"' for load!");
		}
	}
	private static void LoadFields(string name, IList values) {
		int count = PlayerPrefsObscured.GetInt(name + "Size", 0);
		// With no saved Size the count is 0 and the list is left empty, which also drops any
		// initializer contents.
		values.Clear();
		for (int i = 0; i < count; i++) {
			if (values is List<string>) values.Add(PlayerPrefsObscured.GetString(name + i, string.Empty));
			else if (values is List<int>) values.Add(PlayerPrefsObscured.GetInt(name + i, 0));
			else if (values is List<float>) values.Add(PlayerPrefsObscured.GetFloat(name + i, 0f));
			else if (values is List<bool>) values.Add(PlayerPrefsObscured.GetInt(name + i, 0) != 0);
			else Debug.Log("Wrong type '" + name + "' for load array!");
		}
	}
	
}
