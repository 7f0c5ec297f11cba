/*
 * Loads game data from the Data/Data resource, parsed as XML, into static tables: animation
 * timing, the player's attack combos and item prototypes. Awake runs every loader once, in a fixed
 * order, and clears each table just before it is filled. Loaders select nodes by XPath under /Root
 * and read attributes through the Attribute helpers, which turn absent attributes into empty or
 * zero defaults. The first exception stops all remaining steps and is logged, and the component
 * then removes itself.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.IO;

public class DataParser : MonoBehaviour
{
	void Awake()
	{
		try
		{
			TextAsset dataAsset = (TextAsset)Resources.Load("Data/Data");
			
			XmlDocument doc = new XmlDocument();

			doc.Load(new MemoryStream(dataAsset.bytes));

			LoadLocalization(doc, "English");
			LoadLocalization(doc, "Russian");

			// Because each table is cleared just before its loader runs, a failure leaves earlier
			// tables filled, the failing table partly filled and later tables holding their
			// previous content.
			AnimData.AllAnimData.Clear();
			LoadAnimations(doc);

			Player.ListCombo.Clear();
			LoadAttacks(doc);

			Item.Prototypes.Clear();
			foreach (string strType in Item.ItemTypes)
				LoadItems(doc, strType);
		}
		catch (System.Exception e)
		{
			Debug.LogError(e.ToString());
		}
		
		// This runs whether parsing succeeded or failed, and it removes only this component, not
		// its GameObject.
		Destroy(this);
	}

	/// <summary>
	/// Collects From/To pairs from /Root/Localization/&lt;language&gt;; a repeated From value makes
	/// Add throw, which aborts everything after it in Awake.
	/// </summary>
	private void LoadLocalization(XmlDocument doc, string language)
	{
		Dictionary<string, string> replace = new Dictionary<string, string>();
		
		XmlNodeList nodes = doc.DocumentElement.SelectNodes("/Root/Localization/" + language);
		
		foreach (XmlNode node in nodes)
			replace.Add(AttributeString(node.Attributes["From"]), AttributeString(node.Attributes["To"]));
	}

	private void LoadAnimations(XmlDocument doc)
	{
		// Each Animation element becomes one AnimData stored under its Anim attribute, and Speed
		// and AnimEnd keep the AnimData defaults when they are absent.
		XmlNodeList animations = doc.DocumentElement.SelectNodes("/Root/Animations/Animation");

		foreach (XmlNode animationNode in animations)
		{
			AnimData anim = new AnimData();

			if (animationNode.Attributes["Speed"] != null)
				anim.Speed = AttributeFloat(animationNode.Attributes["Speed"]);
			if (animationNode.Attributes["AnimEnd"] != null)
				anim.AnimEnd = AttributeString(animationNode.Attributes["AnimEnd"]);

			XmlNodeList hits = animationNode.SelectNodes("Hit");
			foreach (XmlNode hitNode in hits)
			{
				// Frames is a frame range such as "3-7", and each end is scaled by
				// Utils.AnimTimeFrame to give a time. A missing Frames throws because "" cannot be
				// parsed, and a value without '-' throws because frames[1] does not exist.
				string[] frames = AttributeString(hitNode.Attributes["Frames"]).Split(new char[] { '-' });
				float start = float.Parse(frames[0], System.Globalization.CultureInfo.InvariantCulture) * Utils.AnimTimeFrame;
				float end = float.Parse(frames[1], System.Globalization.CultureInfo.InvariantCulture) * Utils.AnimTimeFrame;
				// The Power text must match an AttackPower member name in any letter case, or
				// Enum.Parse throws.
				AttackPower power = (AttackPower)System.Enum.Parse(typeof(AttackPower), AttributeString(hitNode.Attributes["Power"]), true);
				bool isFoot = AttributeBool(hitNode.Attributes["IsFoot"]);
				string shoot = AttributeString(hitNode.Attributes["Shoot"]);
				// The list is created on the first Hit element, so this loop adds no empty list to
				// an animation without hits.
				if (anim.HitEvents == null)
					anim.HitEvents = new List<AnimHitEvent>();
				anim.HitEvents.Add(new AnimHitEvent(start, end, power, isFoot, shoot.Length > 0 ? shoot : null));
			}

			XmlNodeList effects = animationNode.SelectNodes("Effect");
			foreach (XmlNode effectNode in effects)
			{
				string[] frames = AttributeString(effectNode.Attributes["Frames"]).Split(new char[] { '-' });
				float start = float.Parse(frames[0], System.Globalization.CultureInfo.InvariantCulture) * Utils.AnimTimeFrame;
				float end = float.Parse(frames[1], System.Globalization.CultureInfo.InvariantCulture) * Utils.AnimTimeFrame;
				string name = AttributeString(effectNode.Attributes["Name"]);
				// Node and Weapons are space-separated lists with blank entries dropped. Weapons
				// stays null when the attribute is absent and becomes an empty array when it is
				// present but blank.
				string[] nodes = AttributeString(effectNode.Attributes["Node"]).Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
				string[] weapons = null;
				if (effectNode.Attributes["Weapons"] != null)
					weapons = AttributeString(effectNode.Attributes["Weapons"]).Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
				if (anim.EffectEvents == null)
					anim.EffectEvents = new List<AnimEffectEvent>();
				anim.EffectEvents.Add(new AnimEffectEvent(start, end, name, nodes, weapons));
			}

			AnimData.AllAnimData.Add(AttributeString(animationNode.Attributes["Anim"]), anim);
		}
	}

	/// <summary>
	/// Builds one UnitCombo per section element and appends them to Player.ListCombo in section
	/// order: Base, Dash, Block, Charge, Dodge. Base and Dash take any number of Attack children in
	/// document order, while the other sections take fixed, named children.
	/// </summary>
	private void LoadAttacks(XmlDocument doc)
	{
		XmlNodeList baseAttack = doc.DocumentElement.SelectNodes("/Root/Attacks/Base");
		
		foreach (XmlNode node in baseAttack)
		{
			UnitCombo combo = new UnitCombo(AttackType.Base);
			
			XmlNodeList attacks = node.SelectNodes("Attack");
			foreach (XmlNode attackNode in attacks)
				combo.AddAttack(new UnitAttack(AttributeString(attackNode.Attributes["Anim"])));
			
			Player.ListCombo.Add(combo);
		}

		XmlNodeList dashAttack = doc.DocumentElement.SelectNodes("/Root/Attacks/Dash");

		foreach (XmlNode node in dashAttack)
		{
			UnitCombo combo = new UnitCombo(AttackType.Dash);
			
			XmlNodeList attacks = node.SelectNodes("Attack");
			foreach (XmlNode attackNode in attacks)
				combo.AddAttack(new UnitAttack(AttributeString(attackNode.Attributes["Anim"])));
			
			Player.ListCombo.Add(combo);
		}

		XmlNodeList blockAttack = doc.DocumentElement.SelectNodes("/Root/Attacks/Block");
		
		foreach (XmlNode node in blockAttack)
		{
			UnitCombo combo = new UnitCombo(AttackType.Block);

			// Every named child is required, because SelectSingleNode returns null for a missing
			// one and reading its Attributes then throws.
			string prepare = AttributeString(node.SelectSingleNode("Prepare").Attributes["Anim"]);
			string stay = AttributeString(node.SelectSingleNode("Stay").Attributes["Anim"]);
			string release = AttributeString(node.SelectSingleNode("Release").Attributes["Anim"]);
			string parry = AttributeString(node.SelectSingleNode("Parry").Attributes["Anim"]);
			string hit = AttributeString(node.SelectSingleNode("Hit").Attributes["Anim"]);
			string bbreak = AttributeString(node.SelectSingleNode("Break").Attributes["Anim"]);
			
			// The add order fixes each phase's position in the combo, so reordering these lines
			// changes which animation sits at each position.
			combo.AddAttack(new UnitAttack(prepare));
			combo.AddAttack(new UnitAttack(stay, true));
			combo.AddAttack(new UnitAttack(release));
			combo.AddAttack(new UnitAttack(parry));
			combo.AddAttack(new UnitAttack(hit));
			combo.AddAttack(new UnitAttack(bbreak));
			
			Player.ListCombo.Add(combo);
		}

		XmlNodeList chargeAttack = doc.DocumentElement.SelectNodes("/Root/Attacks/Charge");
		
		foreach (XmlNode node in chargeAttack)
		{
			UnitCombo combo = new UnitCombo(AttackType.Charge);
			
			string prepare = AttributeString(node.SelectSingleNode("Prepare").Attributes["Anim"]);
			string stay = AttributeString(node.SelectSingleNode("Stay").Attributes["Anim"]);
			string attack = AttributeString(node.SelectSingleNode("Attack").Attributes["Anim"]);
			
			combo.AddAttack(new UnitAttack(prepare));
			combo.AddAttack(new UnitAttack(stay, true));
			combo.AddAttack(new UnitAttack(attack));
			
			Player.ListCombo.Add(combo);
		}

		XmlNodeList dodgeAttack = doc.DocumentElement.SelectNodes("/Root/Attacks/Dodge");
		
		foreach (XmlNode node in dodgeAttack)
		{
			UnitCombo combo = new UnitCombo(AttackType.Dodge);
			
			string tumble = AttributeString(node.SelectSingleNode("Tumble").Attributes["Anim"]);
			
			combo.AddAttack(new UnitAttack(tumble));
			
			Player.ListCombo.Add(combo);
		}
	}
	
	/// <summary>
	/// type names both the XML section and the item type: for "Weapon" the query is
	/// /Root/Weapons/Item, and each match becomes a prototype whose Type is "Weapon".
	/// </summary>
	private void LoadItems(XmlDocument doc, string type)
	{
		XmlNodeList items = doc.DocumentElement.SelectNodes("/Root/" + type + "s/Item");
		
		foreach (XmlNode node in items)
		{
			Item proto = new Item();

			proto.Type = type;

			proto.Name = AttributeString(node.Attributes["Name"]);
			proto.PicName = AttributeString(node.Attributes["PicName"]);
			proto.Description = AttributeString(node.Attributes["Description"]);
			proto.Description = proto.Description.Replace("\\n", "\n");

			proto.Slot = AttributeString(node.Attributes["Slot"]);

			// Cost and Params are read as three dash-separated integers and Pack as four;
			// AttributeSequence handles short or missing values.
			AttributeSequence(node.Attributes["Cost"], ref proto.Cost, 3);

			proto.Purchase = AttributeString(node.Attributes["Purchase"]);

			proto.Model = AttributeString(node.Attributes["Model"]);
			proto.AnimPrefix = AttributeString(node.Attributes["AnimPrefix"]);

			proto.Stacked = AttributeBool(node.Attributes["Stacked"]);
			proto.Level = AttributeInt(node.Attributes["Level"]);

			AttributeSequence(node.Attributes["Params"], ref proto.Params, 3);

			proto.BaseUpgrades = AttributeString(node.Attributes["BaseUpgrades"]);
			proto.RareUpgrades = AttributeString(node.Attributes["RareUpgrades"]);
			proto.EpicUpgrades = AttributeString(node.Attributes["EpicUpgrades"]);
			
			AttributeSequence(node.Attributes["Pack"], ref proto.Pack, 4);

			proto.NoDrop = AttributeBool(node.Attributes["NoDrop"]);
			proto.UpgradeSlots = AttributeInt(node.Attributes["UpgradeSlots"]);
			proto.Rare = AttributeBool(node.Attributes["Rare"]);
			proto.Epic = AttributeBool(node.Attributes["Epic"]);
			proto.ConnectionRequired = AttributeBool(node.Attributes["ConnectionRequired"]);

			XmlNodeList showNodes = node.SelectNodes("ShowNode");
			// Child element counts set the array sizes, so an item without ShowNode, Link or
			// Include children gets empty arrays, not null.
			proto.ShowNodes = new string[showNodes.Count];
			for (int i = 0; i < proto.ShowNodes.Length; ++i)
				proto.ShowNodes[i] = AttributeString(showNodes[i].Attributes["Name"]);
			
			XmlNodeList links = node.SelectNodes("Link");
			// LinkModels and LinkNodes are parallel arrays: index i in both comes from the same
			// Link element.
			proto.LinkModels = new string[links.Count];
			proto.LinkNodes = new string[links.Count];
			for (int i = 0; i < proto.LinkModels.Length; ++i)
			{
				proto.LinkModels[i] = AttributeString(links[i].Attributes["Model"]);
				proto.LinkNodes[i] = AttributeString(links[i].Attributes["Node"]);
			}
			
			XmlNodeList includes = node.SelectNodes("Include");
			proto.IncludeNames = new string[includes.Count];
			proto.IncludeCounts = new int[includes.Count];
			for (int i = 0; i < proto.IncludeNames.Length; ++i)
			{
				proto.IncludeNames[i] = AttributeString(includes[i].Attributes["Name"]);
				proto.IncludeCounts[i] = AttributeInt(includes[i].Attributes["Count"]);
			}

			proto.Upgrades = proto.BaseUpgrades;
			
			Item.Prototypes.Add(proto);
		}
	}

	/// <summary>
	/// Always replaces the target with a new zero-filled array of sequenceLength and then fills it
	/// from a dash-separated list. For example, "10-5" with length 3 gives [10, 5, 0], and a
	/// missing attribute gives all zeros. More values than sequenceLength, or a value that is not
	/// an integer, throws.
	/// </summary>
	private void AttributeSequence(XmlAttribute attribute, ref int[] sequence, int sequenceLength)
	{
		sequence = new int[sequenceLength];
		
		string[] values = (attribute != null ? attribute.InnerXml : string.Empty).Split(new char[] { '-' }, System.StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < values.Length; ++i)
			sequence[i] = int.Parse(values[i]);
	}

	// When Attribute doesn't exist return:
	// - string AttributeString(XmlAttribute) - an empty string
	// - int AttributeInt(XmlAttribute) - 0
	// - float AttributeFloat(XmlAttribute) - 0f
	// - bool AttributeBool(XmlAttribute) - false
	
	private string AttributeString(XmlAttribute attribute)
	{
		// Turns the literal two-character sequence backslash-n into a real line break, so text
		// attributes can span several lines.
		return attribute != null ? attribute.Value.Replace("\\n", "\n") : string.Empty;
	}

	private int AttributeInt(XmlAttribute attribute)
	{
		// A present but empty or non-numeric value throws here instead of giving 0.
		return attribute != null ? int.Parse(attribute.InnerXml) : 0;
	}

	private float AttributeFloat(XmlAttribute attribute)
	{
		// The invariant culture makes a dot the decimal separator on every system, as in "1.5".
		return attribute != null ? float.Parse(attribute.InnerXml, System.Globalization.CultureInfo.InvariantCulture) : 0f;
	}

	private bool AttributeBool(XmlAttribute attribute)
	{
		// Only the word True in any letter case gives true, so values such as "1" or "yes" read as
		// false.
		return attribute != null ? attribute.InnerXml.Equals("True", System.StringComparison.CurrentCultureIgnoreCase) : false;
	}
}
