/*
 * Harmony transpiler that rewrites Player.GetTotalFoodValue. It handles health, stamina and eitr
 * in that order. For each, the first read of the Food's stored value is replaced by a read of the
 * item's base food value from its shared data, multiplied by a configured factor. The switch and
 * the factors are read once, when the transpiler runs, and are baked into the IL as constants.
 * Later config changes take effect only if the method is patched again.
 */
using System.Collections.Generic;
using HarmonyLib;
using System.Reflection.Emit;

namespace Calvavex.Glutton.AutoEat {
	[HarmonyPatch]
	internal static class Normalizer {
		/// <summary>
		/// These cached field handles serve both to find the original instructions and to emit the
		/// replacement loads.
		/// </summary>
		static readonly System.Reflection.FieldInfo m_item   = AccessTools.Field(typeof(Player.Food),               nameof(Player.Food.m_item));
		static readonly System.Reflection.FieldInfo m_health = AccessTools.Field(typeof(Player.Food),               nameof(Player.Food.m_health));
		static readonly System.Reflection.FieldInfo m_stamina= AccessTools.Field(typeof(Player.Food),               nameof(Player.Food.m_stamina));
		static readonly System.Reflection.FieldInfo m_eitr   = AccessTools.Field(typeof(Player.Food),               nameof(Player.Food.m_eitr));
		static readonly System.Reflection.FieldInfo m_shared = AccessTools.Field(typeof(ItemDrop.ItemData),         nameof(ItemDrop.ItemData.m_shared));
		static readonly System.Reflection.FieldInfo m_food   = AccessTools.Field(typeof(ItemDrop.ItemData.SharedData), nameof(ItemDrop.ItemData.SharedData.m_food));
		static readonly System.Reflection.FieldInfo m_foodStamina = AccessTools.Field(typeof(ItemDrop.ItemData.SharedData), nameof(ItemDrop.ItemData.SharedData.m_foodStamina));
		static readonly System.Reflection.FieldInfo m_foodEitr    = AccessTools.Field(typeof(ItemDrop.ItemData.SharedData), nameof(ItemDrop.ItemData.SharedData.m_foodEitr));

		[HarmonyTranspiler]
		[HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
		static IEnumerable<CodeInstruction> AdjustFoodBenefits(IEnumerable<CodeInstruction> instructions) {
			// When normalizing is off, the original IL is returned unchanged.
			if (!GluttonPlugin.GetConfigNormalizeFoodBenefit())
				return instructions;

			var codeMatcher = new CodeMatcher(instructions);
			int replaced = 0;

			// food.m_health = m_item.m_shared.m_food * multiplier
			codeMatcher = codeMatcher.MatchStartForward(
				new CodeMatch(ci => ci.LoadsField(m_health)));
			// Each search starts from where the previous edit left the matcher, so stamina is
			// looked for after health, and eitr after stamina.
			if (codeMatcher.IsValid) {
				// The Food instance is already on the stack. Swapping the operand makes it load
				// m_item, and the inserted loads and multiply leave one float where m_health
				// stood. For example, m_food 50 with multiplier 1.5 yields 75.
				codeMatcher = codeMatcher.SetOperandAndAdvance(m_item)
					.InsertAndAdvance(
						new CodeInstruction(OpCodes.Ldfld, m_shared),
						new CodeInstruction(OpCodes.Ldfld, m_food),
						new CodeInstruction(OpCodes.Ldc_R4, GluttonPlugin.GetConfigFoodHealthMultiplier()),
						new CodeInstruction(OpCodes.Mul)
					);
				replaced++;
			}

			// food.m_stamina = m_item.m_shared.m_foodStamina * multiplier
			codeMatcher = codeMatcher.MatchStartForward(
				new CodeMatch(ci => ci.LoadsField(m_stamina)));
			if (codeMatcher.IsValid) {
				codeMatcher = codeMatcher.SetOperandAndAdvance(m_item)
					.InsertAndAdvance(
						new CodeInstruction(OpCodes.Ldfld, m_shared),
						new CodeInstruction(OpCodes.Ldfld, m_foodStamina),
						new CodeInstruction(OpCodes.Ldc_R4, GluttonPlugin.GetConfigFoodStaminaMultiplier()),
						new CodeInstruction(OpCodes.Mul)
					);
				replaced++;
			}

			// food.m_eitr = m_item.m_shared.m_foodEitr * multiplier
			codeMatcher = codeMatcher.MatchStartForward(
				new CodeMatch(ci => ci.LoadsField(m_eitr)));
			if (codeMatcher.IsValid) {
				codeMatcher = codeMatcher.SetOperandAndAdvance(m_item)
					.InsertAndAdvance(
						new CodeInstruction(OpCodes.Ldfld, m_shared),
						new CodeInstruction(OpCodes.Ldfld, m_foodEitr),
						new CodeInstruction(OpCodes.Ldc_R4, GluttonPlugin.GetConfigFoodEitrMultiplier()),
						new CodeInstruction(OpCodes.Mul)
					);
				replaced++;
			}

			// If no stat matched, the untouched original is returned rather than a partly edited
			// stream.
			if (replaced == 0) {
				GluttonPlugin.Log("Normalizer: GetTotalFoodValue benefit pattern not found — Valheim may have changed the method layout. Skipping normalize patch.", BepInEx.Logging.LogLevel.Warning, 0u);
				return instructions;
			}

			// The count shows partial success, for example 2/3 when no eitr read was found.
			GluttonPlugin.Log($"Normalizer: AdjustFoodBenefits applied ({replaced}/3 stats replaced).", BepInEx.Logging.LogLevel.Info, 1u);
			return codeMatcher.InstructionEnumeration();
		}
	}
}
