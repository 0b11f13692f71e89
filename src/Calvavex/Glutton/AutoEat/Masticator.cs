/*
 * Makes the player eat one food item. When configured to remove from inventory, it takes one unit
 * from an inventory stack matched by name. It returns false on null input or when EatFood refuses.
 */
using System.Linq;
using UnityEngine;

namespace Calvavex.Glutton.AutoEat {
	internal static class Masticator {
		public static bool TryToEatMore(Player player, ItemDrop.ItemData food) {
			if (player == null || food == null) return false;

			bool consumeFood = GluttonPlugin.GetConfigRemoveInventory();

			// A missing drop prefab is filled in before eating is attempted.
			if (food.m_dropPrefab == null)
				food.m_dropPrefab = Kitchen.GenerateItemPrefab(food);

			if (!player.EatFood(food)) return false;

			if (consumeFood) {
				Inventory inventory = player.GetInventory();
				if (inventory != null) {
					// The lookup uses the shared name, so the stack reduced may be a different
					// stack of the same food than the one passed in.
					ItemDrop.ItemData foodRef = inventory.GetItem(food.m_shared?.m_name);
					if (foodRef != null) {
						foodRef.m_stack = Mathf.Max(0, foodRef.m_stack - 1);
						if (foodRef.m_stack <= 0)
							inventory.RemoveItem(foodRef);
					}
				}
			}

			GluttonPlugin.Log($"Masticator: ate {food.m_shared?.m_name}", BepInEx.Logging.LogLevel.Debug, 2u);
			return true;
		}
	}
}
