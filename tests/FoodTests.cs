/*
 * Checks the patched food rules against the config file that Game writes: five slots, a 25 percent
 * refresh, normalized benefits and a 1.5 health multiplier. Every food from Game.Food burns for
 * 100 seconds and gives 4 stamina.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using BepInEx.Logging;
using Calvavex.Glutton;
using Calvavex.Glutton.AutoEat;
using Calvavex.Glutton.Patches;
using HarmonyLib;
using Xunit;

public class FoodTests {
	[Fact]
	public void StartBindsTheConfigFileAndPatchesThePlayer() {
		Player player = Game.NewPlayer();
		// The file's 5 overrides the default of 4, and m_maxFoods also being 5 shows that a patch
		// applied it to the player.
		Assert.Equal(5, GluttonPlugin.MaxFoodSlots);
		Assert.Equal(25, GluttonPlugin.GetConfigPercentage());
		Assert.Equal(5, player.m_maxFoods);
	}

	[Fact]
	public void FiveFoodsAreEatenAndASixthIsRefused() {
		Player player = Game.NewPlayer();
		for (int i = 0; i < 5; i++)
			Assert.True(player.EatFood(Game.Food("food" + i)));
		Assert.False(player.EatFood(Game.Food("food5")));
		Assert.Equal(5, player.m_foods.Count);
	}

	[Fact]
	public void WithTheSlotsFullOnlyAFoodDueForRefreshIsEaten() {
		Player player = Game.NewPlayer();
		ItemDrop.ItemData[] foods = Enumerable.Range(0, 5).Select(i => Game.Food("food" + i)).ToArray();
		foreach (ItemDrop.ItemData food in foods)
			player.EatFood(food);
		player.UpdateFood(60f, false);

		Assert.True(player.EatFood(foods[0]));
		// Eating again resets the food's time to its full 100-second burn time.
		Assert.Equal(100f, player.m_foods[0].m_time);
		Assert.False(player.CanEat(foods[0], false));
		Assert.False(player.CanEat(Game.Food("new"), false));
		// At 100 percent, a food already in a slot can be eaten again at any time left, but a new
		// food still finds no free slot.
		GluttonPlugin.percentage.Value = 100;
		Assert.True(player.CanEat(foods[0], false));
		Assert.False(player.CanEat(Game.Food("new"), false));
		GluttonPlugin.percentage.Value = 25;
	}

	[Fact]
	public void NormalizedTotalsAreBaseValuesTimesMultipliers() {
		Player player = Game.NewPlayer();
		player.EatFood(Game.Food("food", 20f));
		player.UpdateFood(60f, false);
		player.GetTotalFoodValue(out float hp, out float stamina, out float eitr);
		// Normalized totals ignore the time left: after 60 seconds, health is 25 base plus 20 ×
		// 1.5 and stamina is 50 plus 4 × 1.
		Assert.Equal(25f + 20f * 1.5f, hp);
		Assert.Equal(50f + 4f, stamina);
	}

	[Theory]
	[InlineData(typeof(CanEat_MaxFoodSlots_Transpiler), "Transpiler")]
	[InlineData(typeof(EatFoodPatch), "Transpiler")]
	[InlineData(typeof(Normalizer), "AdjustFoodBenefits")]
	public void ATranspilerLeavesAMethodWithoutItsPatternAsItIs(Type patch, string name) {
		// A bare load-and-return body has none of the code the transpilers look for, so each one
		// must hand back the same instructions in order.
		List<CodeInstruction> instructions = new List<CodeInstruction> { new CodeInstruction(OpCodes.Ldc_I4_3), new CodeInstruction(OpCodes.Ret) };
		object result = AccessTools.Method(patch, name).Invoke(null, new object[] { instructions });
		Assert.Equal(instructions, (IEnumerable<CodeInstruction>)result);
	}

	[Fact]
	public void LogWritesOnlyUpToTheConfiguredVerbosity() {
		Game.NewPlayer();
		StringWriter output = new StringWriter();
		TextWriter stdout = System.Console.Out;
		System.Console.SetOut(output);
		// LogVerbosity is 0 here, so this level-1 message is dropped.
		GluttonPlugin.Log("detail", LogLevel.Info, 1u);
		GluttonPlugin.Log("warning", LogLevel.Warning, 0u);
		System.Console.SetOut(stdout);
		Assert.DoesNotContain("detail", output.ToString());
		Assert.Contains("warning", output.ToString());
	}
}
