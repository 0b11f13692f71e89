using System.IO;
using Calvavex.Glutton;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the plug-in once, as BepInEx does, from a config file in the working folder, and makes
// players and foods for the tests.
static class Game {
	static Game() {
		Directory.CreateDirectory("BepInEx/config");
		File.WriteAllText($"BepInEx/config/{GluttonPlugin.ModGUID}.cfg", "MaxFoodSlots = 5\nNormalizeFoodBenefit = true\nFoodHealthMultiplier = 1.5\n");
		new GameObject("BepInEx").AddComponent<GluttonPlugin>();
	}

	public static Player NewPlayer() => Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();

	public static ItemDrop.ItemData Food(string name, float health = 10f, int stack = 1) =>
		new ItemDrop.ItemData { m_stack = stack, m_shared = { m_name = name, m_food = health, m_foodStamina = 4f, m_foodBurnTime = 100f } };
}
