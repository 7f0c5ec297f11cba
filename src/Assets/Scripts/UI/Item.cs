/*
 * Models game items. Prototypes loaded elsewhere into Prototypes act as templates, and every owned
 * or shop item is a reflection copy of one. Applied upgrades are stored as a string of UpgradeType
 * character codes. Damage, defence, critical, health, the elemental variants and the display,
 * model and sprite names are all computed from that string on demand. The static Inventory list is
 * mirrored into GameData.Inventory as pipe-separated strings, and in-inventory items re-save the
 * whole list whenever Equipped, Upgrades or Count change. LoadInventory rebuilds the list from
 * those strings, while the store, loot and purchase helpers filter Prototypes by type, level, slot
 * and promo state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class Item
{
    /// <summary>
    /// Each value is the character used for that upgrade in the Upgrades string, so a char read
    /// from that string converts to UpgradeType by its code.
    /// </summary>
    public enum UpgradeType
    {
        None = 0,

        Damage = 'D',
        Defence = 'A',
        Critical = 'C',
        Health = 'H',

        Fire = 'F',
        Ice = 'I',
        Thunder = 'T'
    }

    public const int MaxUpgradeSlots = 10;
    public const int HealthUpgradeValue = 50;

    public const string NameHealthPotion = "Health Potion";
    public const string NameRagePotion = "Rage Potion";
    public const string NameIngot = "Ingot Level ";
    public const string NameCollectedCoins = "Coins Pack 1";
    public const string NameCollectedBadges = "Badges Pack 1";

    public const string NameCoinsPack1 = "Coins Pack 1";
    public const string NameCoinsPack2 = "Coins Pack 2";
    public const string NameBadgesPack1 = "Badges Pack 1";
    public const string NameBadgesPack2 = "Badges Pack 2";
    public const string NameBadgesPackFree = "Free Badges";
    public const string NameCloverBadgesPack = "Clover Badges Pack";

    /// <summary>
    /// This order sets the type order in SortItems; a type missing from this list gets index -1 and
    /// sorts ahead of every listed type.
    /// </summary>
    public static List<string> ItemTypes = new List<string>(new[] {"Weapon", "Armor", "Ingot", "Potion", "ItemPack", "MoneyPack"});
    public static List<Item> Prototypes = new List<Item>();
    public static List<Item> Inventory = new List<Item>();

    public string Name;
    public string PicName;
    public string Description;
    public string Type;
    public string Slot;
    public string Model;
    public int[] Params;
    public int[] Cost;
    public string Purchase;
    public string[] ShowNodes;
    public string[] LinkModels;
    public string[] LinkNodes;
    public string AnimPrefix;
    public bool Stacked;
    public int Level;

    public string BaseUpgrades;
    public string RareUpgrades;
    public string EpicUpgrades;
    /// <summary>
    /// TrackPayment treats indices 0 and 2 as the coin and badge amounts a pack grants, and 1 and 3
    /// as extra amounts that PackEx may replace during a promo.
    /// </summary>
    public int[] Pack;
    public bool NoDrop;

    public int UpgradeSlots;
    public bool Rare;
    public bool Epic;

    public string[] IncludeNames;
    public int[] IncludeCounts;

    public bool ConnectionRequired;

    public bool InInventory
    {
        get { return _InInventory; }
    }

    public bool Upgradable
    {
        // Besides weapons and armor, only the first two ingot levels qualify, because NameIngot +
        // 1 concatenates to "Ingot Level 1".
        get { return Type == "Weapon" || Type == "Armor" || Name == NameIngot + 1 || Name == NameIngot + 2; }
    }

    public bool Equipable
    {
        get { return Slot != string.Empty; }
    }

    public bool Damagable
    {
        get { return Type == "Weapon"; }
    }

    public bool Defencable
    {
        get { return Type == "Armor"; }
    }

    public bool CanBuy
    {
        // Cost[0] is the coin price and Cost[1] the badge price; a zero price counts as affordable
        // whatever the balance.
        get { return HaveCoinsForBuy && HaveBadgesForBuy && HaveProgressForBuy; }
    }

    public bool HaveCoinsForBuy
    {
        get { return Cost[0] == 0 || GameData.Coins >= Cost[0]; }
    }

    public bool HaveBadgesForBuy
    {
        get { return Cost[1] == 0 || GameData.Badges >= Cost[1]; }
    }

    public bool HaveProgressForBuy
    {
        // The level gate is waived for epic weapons, for armor with a badge price, and for every
        // type other than weapon and armor.
        get { return GameManager.GameLevel >= Level || Type == "Weapon" && Epic || Type == "Armor" && Cost[1] > 0 || Type != "Weapon" && Type != "Armor"; }
    }

    public int[] SellCost
    {
        // Each badge (Cost[1]) and each Cost[2] unit is valued at 200 coins, the total is halved,
        // and the result is at least 1; e.g. Cost {1000, 5, 0} sells for (1000 + 1000) / 2 = 1000
        // coins.
        get { return new[] {Mathf.Max((Cost[0] + Cost[1]*200 + Cost[2]*200)/2, 1), 0, 0 }; }
    }

    public int[] UpgradeCost
    {
        // Non-ingot upgrades double in coin price with each upgrade already applied: with 2
        // upgrades the next costs 2^3 * 100 = 800. Ingots cost 500 at level 1 and 2500 otherwise,
        // and the second element is always 25.
        get { return Type != "Ingot" ? new[] {(int) Mathf.Pow(2, Upgrades.Length + 1)*100, 25} : new[] {Level == 1 ? 500 : 2500, 25}; }
    }

    public int BaseValue
    {
        get { return Params[0]; }
    }

    public int UpgradeValue
    {
        get { return Params[1]; }
    }

    public int UpgradeValueEx
    {
        get { return Params[2]; }
    }

    public bool Equipped
    {
        get { return _Equipped; }
        set
        {
            _Equipped = value;
            // Only items flagged as in Inventory persist, so prototypes and store copies can
            // change state without touching saved data.
            if (_InInventory) SaveInventory();
        }
    }

    public string Upgrades
    {
        get { return _Upgrades; }
        set
        {
            _Upgrades = value;
            if (_InInventory) SaveInventory();
        }
    }

    public int Count
    {
        get { return _Count; }
        set
        {
            _Count = value;
            if (_InInventory) SaveInventory();
        }
    }

    public bool Fire
    {
        // The elemental flags only test whether the element's code character appears anywhere in
        // Upgrades.
        get { return Upgrades.Contains(((char)UpgradeType.Fire).ToString()); }
    }

    public bool Ice
    {
        get { return Upgrades.Contains(((char)UpgradeType.Ice).ToString()); }
    }

    public bool Thunder
    {
        get { return Upgrades.Contains(((char)UpgradeType.Thunder).ToString()); }
    }

    public string NiceName
    {
        get
        {
            string nice = string.Empty;

            // Only one element is reflected, in Fire, Ice, Thunder priority, even if several are
            // present.
            if (Fire) nice += "[FF0000]"; else
            if (Ice) nice += "[7AB3FF]"; else
            if (Thunder) nice += "[C6FFF0]";

            nice += Name;

            if (Fire) nice += " of Fire"; else
            if (Ice) nice += " of Ice"; else
            if (Thunder) nice += " of Thunder";

            return nice;
        }
    }

    public string ModelName
    {
        get
        {
            // An item without a model yields an empty name rather than a bare element suffix.
            if (Model == string.Empty) return string.Empty;

            string model = Model;

            if (Fire) model += "_Fire"; else
            if (Ice) model += "_Ice"; else
            if (Thunder) model += "_TS";

            return model;
        }
    }

    public int Critical
    {
        get
        {
            // Base critical is 3, raised to 4 for Rare or 5 for Epic (Rare wins if both are set),
            // and each Critical upgrade adds UpgradeValueEx; e.g. Rare with "CC" and
            // UpgradeValueEx 2 gives 4 + 4 = 8.
            int critical = 3;
            if (Rare) critical = 4; else
            if (Epic) critical = 5;

            int slots = 0;
            // foreach converts each char of Upgrades to UpgradeType by its code, so "DCF" yields
            // Damage, Critical and Fire.
            foreach (UpgradeType c in Upgrades)
            {
                if (c == UpgradeType.Critical) slots++;
            }

            return critical + slots*UpgradeValueEx;
        }
    }

    public int Damage
    {
        get
        {
            int slots = 0;
            foreach (UpgradeType c in Upgrades)
            {
                // Elemental upgrades also count as damage upgrades and each adds UpgradeValue to
                // Damage; RawDamage subtracts them back out.
                if (c == UpgradeType.Damage || c == UpgradeType.Fire || c == UpgradeType.Ice || c == UpgradeType.Thunder) slots++;
            }

            return BaseValue + slots*UpgradeValue;
        }
    }

    public int RawDamage
    {
       // This equals BaseValue plus only the plain Damage upgrades; e.g. BaseValue 10,
       // UpgradeValue 5 and "DF" give Damage 20, FireDamage 5 and RawDamage 15.
       get { return Damage - FireDamage - IceDamage - ThunderDamage; }
    }

    public int FireDamage
    {
        get
        {
            int slots = 0;
            foreach (UpgradeType c in Upgrades)
            {
                if (c == UpgradeType.Fire) slots++;
            }

            return slots*UpgradeValue;
        }
    }

    public int IceDamage
    {
        get
        {
            int slots = 0;
            foreach (UpgradeType c in Upgrades)
            {
                if (c == UpgradeType.Ice) slots++;
            }

            return slots*UpgradeValue;
        }
    }

    public int ThunderDamage
    {
        get
        {
            int slots = 0;
            foreach (UpgradeType c in Upgrades)
            {
                if (c == UpgradeType.Thunder) slots++;
            }

            return slots*UpgradeValue;
        }
    }

    public int Defence
    {
        get
        {
            int slots = 0;
            foreach (UpgradeType c in Upgrades)
            {
                if (c == UpgradeType.Defence) slots++;
            }

            return BaseValue + slots*UpgradeValue;
        }
    }

    public int Health
    {
        get
        {
            int slots = 0;
            foreach (UpgradeType c in Upgrades)
            {
                if (c == UpgradeType.Health) slots++;
            }

            // Health has no base value and scales with item Level: two Health slots on a level 3
            // item give 50 * 2 * 3 = 300.
            return HealthUpgradeValue*slots*Level;
        }
    }

    public int[] PackEx
    {
        get
        {
            // PayBonus is a percentage, and the extra amounts are recomputed from the base
            // amounts; e.g. Pack {1000, 0, 50, 0} with bonus 20 gives {1000, 200, 50, 10}. Without
            // a bonus a new array with Pack's values is returned.
            int bonus = PromoActions.Instance != null ? PromoActions.Instance.PayBonus : 0;

            return bonus > 0 ? new[] { Pack[0], Pack[0]*bonus/100, Pack[2], Pack[2]*bonus/100 } : new[] {Pack[0], Pack[1], Pack[2], Pack[3]};
        }
    }

    /// <summary>
    /// These backing fields let the public setters persist changes, and CloneItem still copies them
    /// because it includes non-public fields.
    /// </summary>
    private string _Upgrades = string.Empty;
    private bool _InInventory = false;
    private bool _Equipped = false;
    private int _Count = 0;

    public Item()
    {
    }

    public static Item CloneItem(Item prototype)
    {
        Item item = new Item();
        // Copies every instance field, private ones included, by plain assignment, so array fields
        // such as Params and Cost reference the prototype's own arrays.
        FieldInfo[] fields = item.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

        foreach (FieldInfo field in fields)
        {
            field.SetValue(item, field.GetValue(prototype));
        }

        return item;
    }

    private string Save()
    {
        // Produces e.g. "Sword|eq|cnt=2|upg=DF|". SubstringParameter reads a value up to the next
        // pipe, so the trailing pipe is required, and the leading pipe lets LoadInventory match
        // "|eq|".
        return Name + (_Equipped ? "|eq" : string.Empty) + (_Count != 0 ? "|cnt=" + _Count : string.Empty) + (_Upgrades != string.Empty ? "|upg=" + _Upgrades : string.Empty) + "|";
    }

    public void SetPicture(UISprite sprite)
    {
        // A non-empty PicName overrides Name as the sprite base name, and the element suffix
        // follows the same priority as NiceName.
        string name = PicName.Length > 0 ? PicName : Name;
        if (Fire) name += "_fire"; else
        if (Ice) name += "_ice"; else
        if (Thunder) name += "_thunder";

        sprite.spriteName = name;
        NGUITools.MakePixelPerfect(sprite.transform);
    }

    public static void LoadInventory(List<string> itemsData)
    {
        // Clearing the flag first keeps items from the old list from re-saving inventory if they
        // are changed later.
        for (int i = 0; i < Inventory.Count; i++) Inventory[i]._InInventory = false;
        Inventory.Clear();

        for (int i = 0; i < itemsData.Count; i++)
        {
            string data = itemsData[i];
            int sepi = data.IndexOf('|');

            string name = sepi != -1 ? data.Substring(0, sepi) : data;
            // parameters keeps its leading pipe, e.g. "|eq|cnt=2|upg=DF|", which the "|eq|" and
            // "|key=" lookups rely on.
            string parameters = sepi != -1 ? data.Substring(sepi) : string.Empty;

            Item item = CloneItem(Item.GetPrototype(name));

            item._Equipped = parameters.Contains("|eq|");
            item._Count = int.Parse(SubstringParameter(parameters, "cnt", "0"));
            item._Upgrades = SubstringParameter(parameters, "upg", string.Empty);

            item._InInventory = true;
            Inventory.Add(item);
        }

        SortItems(Inventory);

        // Writes the loaded list back so GameData.Inventory matches the sorted order.
        SaveInventory();
    }

    private static string SubstringParameter(string parameters, string p, string def)
    {
        if (!parameters.Contains("|" + p + "=")) return def;

        // The value starts after the key plus two characters for the pipe and equals sign. In
        // "|eq|cnt=2|upg=DF|", "|cnt=" is at 3, so s = 8; the next pipe is at 9, so e = 8 and the
        // result is "2".
        int s = parameters.IndexOf("|" + p + "=") + p.Length + 2;
        int e = parameters.IndexOf('|', s) - 1;

        return parameters.Substring(s, e - s + 1);
    }

    private static void SaveInventory()
    {
        string[] savedItems = new string[Inventory.Count];
        for (int i = 0; i < Inventory.Count; i++) savedItems[i] = Inventory[i].Save();

        GameData.Inventory = new List<string>(savedItems);
    }

    public static Item GetPrototype(string itemName)
    {
        // Linear search by exact name, returning the first match or null.
        foreach (Item item in Prototypes) if (item.Name == itemName) return item;
        return null;
    }

    public static List<Item> GetAllWeapons()
    {
        List<Item> items = new List<Item>();
        foreach (Item item in Prototypes)
        {
            if (item.Type != "Weapon") continue;
            items.Add(item);
        }

        SortItems(items);
        return items;
    }

    public static List<Item> GetStoreItems()
    {
        List<Item> storeItems = new List<Item>();
        // Owned items are added as the inventory objects themselves rather than clones, so changes
        // made through the store list persist.
        storeItems.AddRange(Inventory);

        foreach (Item item in Prototypes)
        {
            if (item.Type == "Weapon" || item.Type == "Armor" || FindInventoryItem(item.Name) != null) continue;
            // The clover pack is listed only while the current promo is a clover promo.
            if (item.Name == NameCloverBadgesPack && (PromoActions.Instance.CurPromoAction == null || PromoActions.Instance.CurPromoAction.Type != PromoActions.PromoActionType.Clover))  continue;
            if (item.ConnectionRequired && Application.internetReachability == NetworkReachability.NotReachable) continue;
            storeItems.Add(CloneItem(item));
        }

        foreach (Item item in Prototypes)
        {
            if (item.Type != "Weapon" && item.Type != "Armor") continue;
            // Gear shows up to three levels ahead of the player: at game level 2, level 5 items
            // appear and level 6 items are hidden.
            if (item.Level-3 > GameManager.GameLevel) continue;

            int level = 0;
            foreach (Item iitem in Inventory)
            {
                // Gear is also hidden once anything owned in the same slot has the same or a
                // higher level.
                if (iitem.Slot == item.Slot) level = Mathf.Max(level, iitem.Level);
            }

            if (level >= item.Level) continue;
            storeItems.Add(CloneItem(item));
        }

        SortItems(storeItems);
        return storeItems;
    }

    public static List<Item> GetLootItems(bool rare, bool epic)
    {
        List<Item> items = new List<Item>();

        int level = RoundManager.Instance.GetLootLevel();

        foreach (Item item in Prototypes)
        {
            // The level cap comes from RoundManager, and the list holds prototypes themselves
            // rather than clones.
            if (item.Level > level) continue;

            if (item.Type != "Armor" && item.Type != "Weapon") continue;
            // Rare or epic drops are weapons only, and ordinary drops exclude rare and epic
            // weapons, so armor appears only in ordinary loot.
            if ((rare || epic) && item.Type != "Weapon") continue;

            if (!rare && !epic && item.Type == "Weapon" && (item.Rare || item.Epic)) continue;
            if (rare && !item.Rare || epic && !item.Epic) continue;

            if (item.NoDrop) continue;

            items.Add(item);
        }

        return items;
    }

    public static Item GetDefaultWeapon()
    {
        foreach (Item item in Prototypes)
        {
            if (item.Type != "Weapon") continue;
            // The first weapon in Prototypes order is the default.
            return CloneItem(item);
        }

        return null;
    }

    public static Item FindEquippedItem(string slot)
    {
        return Inventory.Find(i => i.Slot == slot && i.Equipped);
    }

    public static Item AddItem(List<Item> items, string itemName, int count)
    {
        var found = items.Find(i => i.Name == itemName);
        // Stackable items merge into the existing entry, while non-stackable ones always add a new
        // copy, so a list can hold duplicates.
        if (found != null && found.Stacked) found.Count += count; else
        {
            found = CloneItem(GetPrototype(itemName));
            items.Add(found);
            found.Count = count;
        }

        return found;
    }

    public static Item FindInventoryItem(string itemName)
    {
        return Inventory.Find(i => i.Name == itemName);
    }

    public static Item AddInventoryItem(string itemName, int count)
    {
        Item found = FindInventoryItem(itemName);
        if (found != null && found.Stacked) found.Count += count; else
        {
            found = CloneItem(GetPrototype(itemName));
            // The flag is set before Count so the setter saves, but that save runs before the item
            // is added; hence the explicit SaveInventory after adding and sorting.
            found._InInventory = true;
            found.Count = count;

            Inventory.Add(found);

            SortItems(Inventory);

            SaveInventory();
        }

        return found;
    }

    public static void RemoveInventoryItem(Item item)
    {
        // Clearing the flag stops later changes to the removed object from rewriting saved
        // inventory.
        item._InInventory = false;
        Inventory.Remove(item);

        SaveInventory();
    }

    private static void SortItems(List<Item> items)
    {
        // Orders by position in ItemTypes, then by ascending Level, then by Name.
        items.Sort((i1, i2) => i1.Type == i2.Type ? (i1.Level == i2.Level ? i1.Name.CompareTo(i2.Name) : i1.Level - i2.Level) : (ItemTypes.IndexOf(i1.Type) < ItemTypes.IndexOf(i2.Type) ? -1 : 1));
    }

    public static void TrackPayment(Item item, string transactionID)
    {
        // Both totals include the promo extra from PackEx, and the event reports coins if the pack
        // grants any, otherwise badges.
        int freeRewardCoins = item.PackEx[0] + item.PackEx[1];
        int freeRewardBadges = item.PackEx[2] + item.PackEx[3];

        Dictionary<string, object> metricsData = new Dictionary<string, object>();
        metricsData.Add("psUserSpentCurrencyCode", "USD");
        // Cost[2] is reported as a US dollar amount less one cent, so 5 becomes 4.99.
        metricsData.Add("psUserSpentCurrencyAmount", item.Cost[2] - 0.01f);
        metricsData.Add("orderId", item.Purchase);
        metricsData.Add("processor", "appstore");
        metricsData.Add("transactionId", transactionID);
        metricsData.Add("appCurrencyCode", freeRewardCoins > 0 ? "Coins" : "Badges");
        metricsData.Add("appCurrencyAmount", (float)(freeRewardCoins > 0 ? freeRewardCoins : freeRewardBadges));
        AppMetr.TrackPayment(metricsData);
    }
}
