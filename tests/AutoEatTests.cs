/*
 * Drives the auto-eat patches through Player.Update on players made by Game, with F8 as the toggle
 * key. The plug-in and its entries live for the whole run, so each test sets any shared setting it
 * changes back at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Calvavex.Glutton;
using Calvavex.Glutton.AutoEat;
using UnityEngine;
using Xunit;

public class AutoEatTests {
	static void Press(Player player) {
		Input.keyDown = KeyCode.F8;
		player.Update();
		Input.keyDown = KeyCode.None;
	}

	[Fact]
	public void TheKeyTogglesAutoEatUnlessAMenuOrChatHasFocus() {
		Player player = Game.NewPlayer();
		// Auto-eat starts off, so this first press turns it on; the presses made with the menu or
		// the chat open change nothing.
		Press(player);
		Assert.True(GluttonPlugin.AutoEatEnabled.Value);
		Menu.m_visible = true;
		Press(player);
		Menu.m_visible = false;
		Chat.instance = new Chat { m_visible = true };
		Press(player);
		Chat.instance = null;
		Assert.True(GluttonPlugin.AutoEatEnabled.Value);
		Press(player);
		Assert.False(GluttonPlugin.AutoEatEnabled.Value);
	}

	[Fact]
	public void AutoEatEatsTheBestFoodsFirstAndEachOnce() {
		Player player = Game.NewPlayer();
		List<ItemDrop.ItemData> items = player.GetInventory().GetAllItems();
		// With 4 stamina each, the scores are top 34, mid 14 and low 5. The single top and low
		// stacks are used up and leave the list. The two-stack mid loses one, and the second mid
		// stack stays whole because that food already holds a slot.
		items.AddRange(new[] { Game.Food("low", 1f), Game.Food("top", 30f), Game.Food("mid", 10f, 2), Game.Food("mid", 10f) });
		GluttonPlugin.AutoEatEnabled.Value = true;
		player.Update();
		GluttonPlugin.AutoEatEnabled.Value = false;
		Assert.Equal(new[] { "top", "mid", "low" }, player.m_foods.Select(food => food.m_name));
		Assert.Equal(new[] { "mid x1", "mid x1" }, items.Select(item => $"{item.m_shared.m_name} x{item.m_stack}"));
	}

	[Fact]
	public void ScoredFoodsSortWorstFirstWhenBestFirstIsOff() {
		Game.NewPlayer();
		GluttonPlugin.eatBestFoodsFirst.Value = false;
		List<ScoredFood> foods = new[] { Game.Food("mid", 10f), Game.Food("low", 1f), Game.Food("top", 30f) }.Select(food => new ScoredFood(food)).ToList();
		foods.Sort();
		GluttonPlugin.eatBestFoodsFirst.Value = true;
		Assert.Equal(new[] { "low", "mid", "top" }, foods.Select(scored => scored.food.m_shared.m_name));
	}

	[Theory]
	[InlineData(true, 1)]
	[InlineData(false, 2)]
	public void MasticatorTakesFromTheStackOnlyWhenSet(bool removeInventory, int left) {
		Player player = Game.NewPlayer();
		ItemDrop.ItemData food = Game.Food("food", stack: 2);
		player.GetInventory().GetAllItems().Add(food);
		GluttonPlugin.removeInventory.Value = removeInventory;
		Assert.True(Masticator.TryToEatMore(player, food));
		GluttonPlugin.removeInventory.Value = true;
		Assert.Equal(left, food.m_stack);
		// Whether or not the stack shrinks, eating gives the item a generated drop prefab that
		// carries this same item data.
		Assert.Same(food, food.m_dropPrefab.GetComponent<ItemDrop>().m_itemData);
	}
}
