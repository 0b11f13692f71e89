// Stand-in for the game's own types: the player with its food slots and inventory, items, the HUD
// and the parts of the UI that take the keyboard's focus. The game's rules only as far as the
// plug-in's patches act on them; the game caps the food slots at 3.
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour {
	public ItemData m_itemData;

	public class ItemData {
		public SharedData m_shared = new SharedData();
		public int m_stack = 1;
		public GameObject m_dropPrefab;

		public class SharedData {
			public string m_name;
			public float m_food, m_foodStamina, m_foodEitr, m_foodBurnTime;
		}
	}
}

public class Inventory {
	readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

	public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

	public ItemDrop.ItemData GetItem(string name) => m_inventory.Find(item => item.m_shared.m_name == name);

	public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);
}

public class Player : MonoBehaviour {
	public static Player m_localPlayer;
	public int m_maxFoods = 3;
	public float m_baseHP = 25f, m_baseStamina = 50f;
	public List<Food> m_foods = new List<Food>();
	readonly Inventory m_inventory = new Inventory();

	public class Food {
		public string m_name;
		public ItemDrop.ItemData m_item;
		public float m_time, m_health, m_stamina, m_eitr;

		public bool CanEatAgain() => m_time < m_item.m_shared.m_foodBurnTime / 2f;
	}

	// The frame hooks that the plug-in attaches to.
	void Awake() {
	}

	public void Update() {
	}

	public Inventory GetInventory() => m_inventory;

	public bool CanEat(ItemDrop.ItemData item, bool showMessages) {
		Food eaten = m_foods.Find(food => food.m_name == item.m_shared.m_name);
		if (eaten != null && !eaten.CanEatAgain()) return false;
		return m_foods.Count < 3;
	}

	public bool EatFood(ItemDrop.ItemData item) {
		if (!CanEat(item, false)) return false;
		Food food = m_foods.Find(eaten => eaten.m_name == item.m_shared.m_name);
		if (food == null) {
			if (m_foods.Count >= 3) return false;
			m_foods.Add(food = new Food { m_name = item.m_shared.m_name });
		}
		else if (!food.CanEatAgain()) return false;

		food.m_item = item;
		food.m_time = item.m_shared.m_foodBurnTime;
		UpdateFood(0f, true);
		return true;
	}

	// Burns each food's time down; its values fall with the time it has left, and a food whose
	// time is up leaves its slot.
	public void UpdateFood(float dt, bool forceUpdate) {
		foreach (Food food in m_foods) {
			food.m_time -= dt;
			float left = System.Math.Max(0f, food.m_time / food.m_item.m_shared.m_foodBurnTime);
			food.m_health = food.m_item.m_shared.m_food * left;
			food.m_stamina = food.m_item.m_shared.m_foodStamina * left;
			food.m_eitr = food.m_item.m_shared.m_foodEitr * left;
		}
		m_foods.RemoveAll(food => food.m_time <= 0f);
	}

	public void GetTotalFoodValue(out float hp, out float stamina, out float eitr) {
		hp = m_baseHP;
		stamina = m_baseStamina;
		eitr = 0f;
		foreach (Food food in m_foods) {
			hp += food.m_health;
			stamina += food.m_stamina;
			eitr += food.m_eitr;
		}
	}

	public void Message(MessageHud.MessageType type, string msg) => System.Console.WriteLine($"[HUD] {msg}");
}

public class MessageHud {
	public enum MessageType { Center }
}

// The parts of the UI that take the keyboard's focus; none has it unless the host says so.
public class Console { public static bool m_visible; public static bool IsVisible() => m_visible; }

public class TextInput { public static bool m_visible; public static bool IsVisible() => m_visible; }

public class Minimap { public static bool m_inTextInput; public static bool InTextInput() => m_inTextInput; }

public class Menu { public static bool m_visible; public static bool IsVisible() => m_visible; }

public class Chat {
	public static Chat instance;
	public bool m_visible;

	public bool IsChatDialogWindowVisible() => m_visible;
}
