using UnityEngine;

namespace Calvavex.Glutton.AutoEat {
	internal static class Kitchen {
		// A drop prefab for an item that has none: an object named after the food that carries it.
		public static GameObject GenerateItemPrefab(ItemDrop.ItemData food) {
			GameObject prefab = new GameObject(food.m_shared?.m_name);
			prefab.AddComponent<ItemDrop>().m_itemData = food;
			return prefab;
		}

		// A food's worth as a meal.
		public static float GetFitnessScore(this ItemDrop.ItemData food) =>
			food.m_shared.m_food + food.m_shared.m_foodStamina + food.m_shared.m_foodEitr;
	}
}
