/*
 * Spawns collectible drops on the floor and handles their pickup. AddBonus snaps the spawn point
 * to the floor, loads the model and optional spawn effect from a table keyed by reward, and fills
 * in the fields the new Bonus reads. Start then plays an entrance: coins stay hidden briefly,
 * items get a glowing model, and every non-coin hops. Only when the entrance ends does Start arm
 * the pickup by setting the start time. After that, Update credits the reward when the player's
 * hit rectangle covers the drop, or removes the drop once its lifetime runs out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Bonus : MonoBehaviour
{
    public enum Reward
    {
        Coins,
        Badges,
        Ingot,
        Health,
        Rage,
        Item,
        Clover,
    }

    public string DropReason = "Floor";

    /// <summary>
    /// Seconds a drop stays collectible, counted from when Start arms it rather than from spawning.
    /// </summary>
    public const float Lifetime = 20;

    static public void AddBonus(Reward reward, Vector3 pos, int count, string dropReason, string itemName = null)
    {
        // Casts down from two units above pos for up to four units against the Floor layer only,
        // so the floor must lie within two units above or below pos; with no hit, nothing is
        // spawned and the call returns silently.
        int mask = 1 << LayerMask.NameToLayer("Floor");
        RaycastHit hit;
        if (!Physics.Raycast(pos + Vector3.up * 2, Vector3.down, out hit, 4, mask))
        {
            return;
        }
        pos = hit.point;

        // Each reward owns three table slots starting at reward*3: model, spawn effect, pickup
        // effect.
        GameObject prefab = (GameObject)Resources.Load(_Prefabs[(int)reward * 3]);
        GameObject obj = (GameObject)Instantiate(prefab, pos, prefab.transform.rotation);
        // Adds the component when the prefab lacks it, so the fields set below always have a
        // target.
        if (obj.GetComponent<Bonus>() == null)
        {
            obj.AddComponent<Bonus>();
        }
        obj.GetComponent<Bonus>().BonusReward = reward;
        obj.GetComponent<Bonus>().Count = count;
        obj.GetComponent<Bonus>().DropReason = dropReason;
        obj.GetComponent<Bonus>().ItemName = itemName;

        if (_Prefabs[(int)reward * 3 + 1] != null)
        {
            GameObject fxPrefab = (GameObject)Resources.Load(_Prefabs[(int)reward * 3 + 1]);
            GameObject fxObj = (GameObject)Instantiate(fxPrefab, pos, fxPrefab.transform.rotation);
            // The spawn effect is parented to the drop so it is destroyed together with it.
            fxObj.transform.parent = obj.transform;
        }
    }

    public Reward BonusReward;
    public int Count;
    public string ItemName;

    /// <summary>
    /// Three entries per Reward value, in enum order, where null means no effect; for Health (value
    /// 3) slots 9, 10 and 11 hold its model, no spawn effect and the effect played on pickup. A new
    /// Reward needs three entries in the matching position.
    /// </summary>
    static string[] _Prefabs = new string[]{
            "Bonuses/Coins", "Effects/Coins", null,
            "Bonuses/Badges", null, null,
            "Bonuses/Ingot", null, null,
            "Bonuses/Health", null, "Effects/Life Effect",
            "Bonuses/Rage", null, "Effects/Rage Effect",
            "Bonuses/Item", null, null,
            "Bonuses/Clover", null, null
    };

    /// <summary>
    /// Stays zero until Start finishes its entrance; Update treats zero as not yet collectible.
    /// </summary>
    float _StartTime;

    IEnumerator Start()
    {
        if (BonusReward == Bonus.Reward.Coins)
        {
            // Coins stay invisible for the first 0.8 seconds and skip the hop below.
            renderer.enabled = false;
            yield return new WaitForSeconds(0.8f);
            renderer.enabled = true;
        }
        if (BonusReward == Bonus.Reward.Item)
        {
            // The shown model is built from the item prototype's main model, when it has one, plus
            // every linked model, and each gets an extra glowing rim material.
            Item item = Item.GetPrototype(ItemName);
            List<string> modelNames = new List<string>();
            if (item.ModelName != string.Empty)
            {
                modelNames.Add(item.ModelName);
            }
            foreach (string link in item.LinkModels)
            {
                modelNames.Add(link);
            }
            Material glowMaterial = new Material(Shader.Find("ShurikenMagic/TransparentRim"));
            glowMaterial.SetFloat("_AllPower", 10.0f);
            foreach (string modelName in modelNames)
            {
                GameObject modelPrefab = (GameObject)Resources.Load(modelName, typeof(GameObject));
                // A missing model is logged and skipped; the other models still appear.
                if (modelPrefab == null)
                {
                    Debug.LogError("Can't find " + modelName);
                    continue;
                }
                GameObject model = (GameObject)Instantiate(modelPrefab, transform.position, Quaternion.identity);
                model.transform.parent = transform;
                Weapon.DestroyAttackPoints(model.transform, false);

                List<Material> materials = new List<Material>(model.renderer.materials);
                materials.Add(glowMaterial);
                model.renderer.materials = materials.ToArray();
            }
        }

        if (BonusReward != Bonus.Reward.Coins)
        {

            // Starts as a zero-size box at the drop's position and grows over mesh renderers only,
            // so particle effect renderers do not inflate the height.
            Bounds bounds = new Bounds(transform.position, Vector3.zero);
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }

            // Raises the resting point by half the model's height and jitters it by up to 0.2
            // units on x and z; the drop then hops two units above that point and falls back,
            // taking half a second each way.
            Vector3 pos = transform.position + new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), bounds.extents.y, UnityEngine.Random.Range(-0.2f, 0.2f));
            Vector3 upPos = pos + Vector3.up * 2;

            iTween.MoveTo(gameObject, iTween.Hash("position", upPos, "time", 0.5f, "easetype", iTween.EaseType.easeOutSine));
            yield return new WaitForSeconds(0.5f);
            iTween.Stop(gameObject);
            iTween.MoveTo(gameObject, iTween.Hash("position", pos, "time", 0.5f, "easetype", iTween.EaseType.easeInSine));
            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitForSeconds(0.3f);
        // Pickup is armed only after the entrance plus 0.3 seconds, and the ground-plane position
        // is sampled now, after the hop has settled.
        _StartTime = Time.time;
        _PosVec = new Vector2(transform.position.x, transform.position.z);
    }

    Vector2 _PosVec;

    void Update()
    {
        if (_StartTime == 0)
        {
            return;
        }
        // Only x and z are compared against the player's hit rectangle, so height does not matter.
        if (Player.Instance.RectHit.Contains(_PosVec))
        {
            if (BonusReward == Reward.Coins)
            {
                GUIGame.Instance.AddFlyMessageCoins(Count);
                Item.AddItem(RoundManager.Instance.CollectedLoot, "Coins Pack 1", Count);
            }
            else if (BonusReward == Reward.Badges)
            {
                // A Count of 1 gives +1 Badge, and a Count of 2 gives +2 Badges.
                GUIGame.Instance.AddFlyMessage("+" + Count + " Badge" + ((Count > 1) ? "s" : string.Empty));
                Item.AddItem(RoundManager.Instance.CollectedLoot, "Badges Pack 1", Count);
            }
            else if (BonusReward == Reward.Ingot)
            {
                // The ingot name comes from the current location's difficulty, so difficulty 3
                // adds Ingot Level 3.
                int difficulty = RoundManager.Instance.CurLocation.Difficulty;
                Item.AddItem(RoundManager.Instance.CollectedLoot, "Ingot Level " + difficulty, Count);
                GUIGame.Instance.AddFlyMessage("+" + Count + " Ingot Level " + difficulty);
            }
            else if (BonusReward == Reward.Health)
            {
                // Potions go straight to the inventory rather than the round loot, which is why
                // the potion display is refreshed here.
                Item.AddInventoryItem("Health Potion", Count);
                GUIGame.Instance.RefreshPotionsInfo();
                GUIGame.Instance.AddFlyMessage("+1 Health Potion");
                GameStats.OnHPCollect();
            }
            else if (BonusReward == Reward.Rage)
            {
                Item.AddInventoryItem("Rage Potion", Count);
                GUIGame.Instance.RefreshPotionsInfo();
                GUIGame.Instance.AddFlyMessage("+1 Rage Potion");
                GameStats.OnFuryCollect();
            }
            else if (BonusReward == Reward.Item)
            {
                Item item = Item.AddItem(RoundManager.Instance.CollectedLoot, ItemName, Count);
                GUIGame.Instance.AddFlyMessage(item.NiceName);
            }
            else if (BonusReward == Reward.Clover)
            {
                // Clover only shows a message and adds nothing here.
                GUIGame.Instance.AddFlyMessage("[FFFF00]Clover");
            }
            Player.Instance.Sound.PlayBonus();

            // The pickup effect is not parented, so it outlives the drop destroyed below.
            if (_Prefabs[(int)BonusReward * 3 + 2] != null)
            {
                GameObject endFxPrefab = (GameObject)Resources.Load(_Prefabs[(int)BonusReward * 3 + 2]);
                Instantiate(endFxPrefab, transform.position + Vector3.up * 0.2f, endFxPrefab.transform.rotation);
            }

            Destroy(gameObject);
        }
        else if (Time.time >= _StartTime + Lifetime)
        {
            // An uncollected drop vanishes Lifetime seconds after being armed.
            Destroy(gameObject);
        }
    }
}
