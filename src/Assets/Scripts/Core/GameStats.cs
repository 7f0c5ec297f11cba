/*
 * Records gameplay events and builds quest status from the counters in GameData. Each On method
 * raises one GameData counter and usually adds a fixed score bonus; because these are GameData
 * setters, every change is written to storage at once. GetQuest rebuilds a quest from the current
 * counters and location progress on every call, so a quest holds no state of its own.
 */
using UnityEngine;

public static class GameStats {
	
	// Progress statistics
	public static int Scores { get { return GameData.Scores; } set { GameData.Scores = value; } }
	public static int Hits { get { return GameData.Hits; } set { GameData.Hits = value; } }
	public static int Kills { get { return GameData.Kills; } set { GameData.Kills = value; } }
	public static int Combos { get { return GameData.Combos; } set { GameData.Combos = value; } }
	public static int Fatality { get { return GameData.Fatality; } set { GameData.Fatality = value; } }
	public static int HPCollected { get { return GameData.HPCollected; } set { GameData.HPCollected = value; } }
	public static int FuryCollected { get { return GameData.FuryCollected; } set { GameData.FuryCollected = value; } }
	public static int FuryAttacks { get { return GameData.FuryAttacks; } set { GameData.FuryAttacks = value; } }
	public static int Deaths { get { return GameData.Deaths; } set { GameData.Deaths = value; } }
	
	/// <summary>
	/// Each call also saves Scores, since the increment runs through the GameData setter.
	/// </summary>
	public static void OnHit() { GameData.Hits++; GameData.Scores += 1; }
	public static void OnKill() { GameData.Kills++; GameData.Scores += 50; }
	public static void OnZombyKill() { GameData.ZombyKills++; }
	public static void OnOrkKill() { GameData.OrkKills++; }
	public static void OnCombo() { GameData.Combos++; GameData.Scores += 80; }
	public static void OnFatality() { GameData.Fatality++; GameData.Scores += 100; }
	public static void OnHPCollect() { GameData.HPCollected++; GameData.Scores += 20; }
	public static void OnFuryCollect() { GameData.FuryCollected++; GameData.Scores += 20; }
	public static void OnFuryAttack() { GameData.FuryAttacks++; GameData.Scores += 100; }
	/// <summary>
	/// A death removes a quarter of the score, rounded down by integer division, so 103 becomes 103
	/// - 25 = 78.
	/// </summary>
	public static void OnPlayerDeath() { GameData.Deaths++; GameData.Scores -= GameData.Scores / 4; }
	
	public static void OnWeaponPurchase() { GameData.WeaponPurchases++; }
	public static void OnArmorPurchase() { GameData.ArmorPurchases++; }
	public static void OnWeaponUpgrade() { GameData.WeaponUpgrades++; GameData.Scores += 200; }
	public static void OnArmorUpgrade() { GameData.ArmorUpgrades++; GameData.Scores += 200; }
	public static void OnWeaponFullUpgrade() { GameData.WeaponFullUpgrades++; GameData.Scores += 1000; }
	public static void OnArmorFullUpgrade() { GameData.ArmorFullUpgrades++; GameData.Scores += 1000; }
	
	/// <summary>
	/// Count must match the number of cases in GetQuest; GameData sizes its reward flags from it.
	/// </summary>
	public class Quest {
		public const int Count = 11;
		public bool RewardTaken = false;
		public string Name = null;
		public string Description = null;
		public int ProgressCur = 0;
		public int ProgressMax = 0;
		public int RewardCoins = 0;
		public int RewardBadges = 0;
	}
	
	/// <summary>
	/// An index outside 0 to 10 returns a Quest with a null Name and zero progress. RewardTaken is
	/// not filled in here.
	/// </summary>
	public static Quest GetQuest(int index) {
		Quest result = new Quest();
		switch (index) {
		case 0:
			result.Name = "Kill10Zombie10Ork";
			result.Description = "Kill 10 zombies and 10 orks";
			// Each kill type is capped at 10, so 15 zombies and 4 orks give 10 + 4 = 14 out of 20.
			result.ProgressCur = Mathf.Min(GameData.ZombyKills, 10) + Mathf.Min(GameData.OrkKills, 10);
			result.ProgressMax = 20;
			result.RewardCoins = 100;
			break;
		case 1:
			result.Name = "Kill50Zombie50Ork";
			result.Description = "Kill 50 zombies and 50 orks";
			result.ProgressCur = Mathf.Min(GameData.ZombyKills, 50) + Mathf.Min(GameData.OrkKills, 50);
			result.ProgressMax = 100;
			result.RewardCoins = 200;
			break;
		case 2:
			result.Name = "Kill100Zombie100Ork";
			result.Description = "Kill 100 zombies and 100 orks";
			result.ProgressCur = Mathf.Min(GameData.ZombyKills, 100) + Mathf.Min(GameData.OrkKills, 100);
			result.ProgressMax = 200;
			result.RewardCoins = 400;
			break;
		case 3:
			result.Name = "Kill300Enemies";
			result.Description = "Kill 300 enemies";
			result.ProgressCur = GameData.Kills;
			result.ProgressMax = 300;
			result.RewardCoins = 150;
			result.RewardBadges = 2;
			break;
		case 4:
			result.Name = "Kill500Enemies";
			result.Description = "Kill 500 enemies";
			result.ProgressCur = GameData.Kills;
			result.ProgressMax = 500;
			result.RewardCoins = 250;
			result.RewardBadges = 3;
			break;
		case 5:
			result.Name = "DiscoverAllLocations";
			result.Description = "Discover all locations";
			foreach (var locationPair in GameManager.Instance.Locations) {
				// A location counts as discovered once its progress string has at least as many
				// digits as it has floors.
				if (GameData.GetLocationProgress(locationPair.Key).Length >= locationPair.Value.FloorsCount) result.ProgressCur++;
			}
			result.ProgressMax = GameManager.Instance.Locations.Count;
			result.RewardBadges = 15;
			break;
		case 6:
			result.Name = "DefeatAllBosses";
			result.Description = "Defeat all bosses";
			result.ProgressCur = 0;
			result.ProgressMax = 0;
			foreach (var locationPair in GameManager.Instance.Locations) {
				var progress = GameData.GetLocationProgress(locationPair.Key);
				foreach (var bossFloor in locationPair.Value.BossFloors) {
					// Boss floors are used as 0-based indexes into the progress digits, and a
					// digit above 0 counts as defeated. Bosses not yet reached still add to
					// ProgressMax.
					if (bossFloor < progress.Length) if (int.Parse(progress.Substring(bossFloor, 1)) > 0) result.ProgressCur++;
					result.ProgressMax++;
				}
			}
			result.RewardBadges = 50;
			break;
		case 7:
			result.Name = "UpgradeArmor";
			result.Description = "Make an upgrade of armor";
			result.ProgressCur = GameData.ArmorUpgrades;
			result.ProgressMax = 1;
			result.RewardCoins = 100;
			break;
		case 8:
			result.Name = "BuyArmor";
			result.Description = "Buy a armor";
			result.ProgressCur = GameData.ArmorPurchases;
			result.ProgressMax = 1;
			result.RewardBadges = 5;
			break;
		case 9:
			result.Name = "BuyWeapon";
			result.Description = "Buy a weapon";
			result.ProgressCur = GameData.WeaponPurchases;
			result.ProgressMax = 1;
			result.RewardBadges = 5;
			break;
		case 10:
			result.Name = "FullUpgradeArmor";
			result.Description = "Make a full upgrade of any armor part";
			result.ProgressCur = GameData.ArmorFullUpgrades;
			result.ProgressMax = 1;
			result.RewardBadges = 25;
			break;
		}
		// ProgressCur can go past ProgressMax for the counter-based quests because those counters
		// are not capped.
		return result;
	}
	
}
