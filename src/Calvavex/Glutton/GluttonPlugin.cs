/*
 * Starts the plug-in and holds its settings. Awake binds each setting in the General section
 * through Bind, which also adds it to a ConfigSync named after the plug-in's GUID, and then
 * applies every Harmony patch in the assembly. The static entries and getters let patches read the
 * current values without an instance. Settings bound as synchronized follow a server's values
 * while joined, while the auto-eat switch, its key and the log verbosity stay local. Log reads
 * logVerbosity, so it fails with a null entry if called before Awake has run.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ServerSync;
using UnityEngine;

namespace Calvavex.Glutton {
	[BepInPlugin(ModGUID, ModName, ModVersion)]
	public class GluttonPlugin : BaseUnityPlugin {
		public const string ModGUID = "calvavex.glutton";
		public const string ModName = "Glutton";
		public const string ModVersion = "1.0.0";

		public static ConfigEntry<bool> AutoEatEnabled;
		public static ConfigEntry<KeyboardShortcut> ToggleAutoEatKey;
		internal static ConfigEntry<int> maxFoodSlots, percentage, logVerbosity;
		internal static ConfigEntry<bool> normalizeFoodBenefit, removeInventory, eatBestFoodsFirst;
		internal static ConfigEntry<float> foodHealthMultiplier, foodStaminaMultiplier, foodEitrMultiplier;
		static ManualLogSource logger;
		ConfigSync configSync;

		public static int MaxFoodSlots => maxFoodSlots.Value;
		public static int GetMaxSlots() => MaxFoodSlots;
		public static int GetConfigPercentage() => percentage.Value;
		public static bool GetConfigNormalizeFoodBenefit() => normalizeFoodBenefit.Value;
		public static float GetConfigFoodHealthMultiplier() => foodHealthMultiplier.Value;
		public static float GetConfigFoodStaminaMultiplier() => foodStaminaMultiplier.Value;
		public static float GetConfigFoodEitrMultiplier() => foodEitrMultiplier.Value;
		public static bool GetConfigRemoveInventory() => removeInventory.Value;
		public static bool GetConfigEatBestFoodsFirst() => eatBestFoodsFirst.Value;

		void Awake() {
			logger = Logger;
			// The ConfigSync has to exist before the first Bind, because Bind adds every entry to
			// it.
			configSync = new ConfigSync(ModGUID);

			// The range clamps a value read from the file: 12 becomes 10, 1 becomes 3.
			maxFoodSlots = Bind("MaxFoodSlots", 4, "Food slots (the game has 3).", new AcceptableValueRange<int>(3, 10));
			percentage = Bind("RefreshPercentage", 25, "With the slots full, a food can be eaten again at or below this percentage of its time left.", new AcceptableValueRange<int>(0, 100));
			normalizeFoodBenefit = Bind("NormalizeFoodBenefit", false, "Foods give their full benefits times the multipliers; read at start.");
			foodHealthMultiplier = Bind("FoodHealthMultiplier", 1f, "Health multiplier.");
			foodStaminaMultiplier = Bind("FoodStaminaMultiplier", 1f, "Stamina multiplier.");
			foodEitrMultiplier = Bind("FoodEitrMultiplier", 1f, "Eitr multiplier.");
			removeInventory = Bind("RemoveFromInventory", true, "Auto-eat takes what it eats from the inventory.");
			eatBestFoodsFirst = Bind("EatBestFoodsFirst", true, "Auto-eat eats the foods of most worth first.");
			AutoEatEnabled = Bind("AutoEatEnabled", false, "Auto-eat foods from the inventory.", synchronized: false);
			ToggleAutoEatKey = Bind("ToggleAutoEatKey", new KeyboardShortcut(KeyCode.F8), "Turns auto-eat on and off.", synchronized: false);
			logVerbosity = Bind("LogVerbosity", 0, "0 warnings, 1 what the patches do, 2 each food auto-eaten.", new AcceptableValueRange<int>(0, 2), false);

			// Patching comes after all binds, so any patched method reads entries that are already
			// set.
			new Harmony(ModGUID).PatchAll(Assembly.GetExecutingAssembly());
		}

		// A synchronized setting is enforced by the server; the configuration manager shows it
		// read-only while it is.
		ConfigEntry<T> Bind<T>(string key, T defaultValue, string description, AcceptableValueBase range = null, bool synchronized = true) {
			// Only synchronized entries carry a ConfigurationManagerAttributes tag, which is what
			// ConfigSync's SetReadOnly flips; local ones have none and never show read-only.
			ConfigDescription configDescription = synchronized
				? new ConfigDescription(description, range, new ConfigurationManagerAttributes())
				: new ConfigDescription(description, range);
			ConfigEntry<T> entry = Config.Bind("General", key, defaultValue, configDescription);
			// The flag decides whether ConfigSync sends this entry to peers and applies a server's
			// value to it.
			configSync.AddConfigEntry(entry).SynchronizedConfig = synchronized;
			return entry;
		}

		public static void Log(string message, LogLevel level, uint verbosity) {
			// Lower numbers mean more important messages: one of verbosity 1 is written only when
			// LogVerbosity is 1 or 2, while verbosity 0 passes at every allowed setting.
			if (verbosity <= logVerbosity.Value)
				logger.Log(level, message);
		}
	}
}
