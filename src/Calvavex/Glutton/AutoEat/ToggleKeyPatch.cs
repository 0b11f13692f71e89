/*
 * After each Player.Update for the local player, pressing the toggle key flips the auto-eat
 * setting and shows the new state at screen center. The key is ignored while the console, text
 * input, map text field, menu or chat window is open.
 */
using HarmonyLib;
using UnityEngine;

namespace Calvavex.Glutton.AutoEat {
	[HarmonyPatch(typeof(Player), nameof(Player.Update))]
	public static class ToggleKeyPatch {
		[HarmonyPostfix]
		static void Postfix(Player __instance) {
			if (Player.m_localPlayer != __instance) return;
			if (Console.IsVisible() || TextInput.IsVisible() || Minimap.InTextInput() || Menu.IsVisible()
				|| (Chat.instance != null && Chat.instance.IsChatDialogWindowVisible()))
				return;

			if (GluttonPlugin.ToggleAutoEatKey.Value.IsDown()) {
				bool prev = GluttonPlugin.AutoEatEnabled.Value;
				GluttonPlugin.AutoEatEnabled.Value = !prev;
				__instance.Message(MessageHud.MessageType.Center, $"Auto Eat: {!prev}");
				GluttonPlugin.Log($"Auto Eat toggled: {!prev}", BepInEx.Logging.LogLevel.Info, 0u);
			}
		}
	}
}
