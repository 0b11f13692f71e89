using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace Calvavex.Glutton.AutoEat {
	[HarmonyPatch(typeof(Player), nameof(Player.Update))]
	public static class AutoEatPatch {
		// After the toggle key's postfix, so that a press takes effect in its own frame.
		[HarmonyPostfix, HarmonyPriority(Priority.Low)]
		static void Postfix(Player __instance) {
			if (Player.m_localPlayer != __instance || !GluttonPlugin.AutoEatEnabled.Value) return;

			List<ScoredFood> foods = __instance.GetInventory().GetAllItems()
				.Where(item => item.GetFitnessScore() > 0f && __instance.CanEat(item, false))
				.Select(item => new ScoredFood(item))
				.ToList();
			foods.Sort();
			foreach (ScoredFood scored in foods)
				Masticator.TryToEatMore(__instance, scored.food);
		}
	}
}
