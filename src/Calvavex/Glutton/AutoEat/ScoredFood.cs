/*
 * Pairs a food item with a fitness score computed once at construction. The pair sorts highest
 * first or lowest first depending on config.
 */
using System;

namespace Calvavex.Glutton.AutoEat {
	internal class ScoredFood : IComparable<ScoredFood> {
		public float score = 0;
		public ItemDrop.ItemData food = null;

		public ScoredFood(ItemDrop.ItemData food) {
			this.food = food;
			this.score = food.GetFitnessScore();
		}


		public int CompareTo(ScoredFood other) {
			// The config is read on every comparison.
			if (GluttonPlugin.GetConfigEatBestFoodsFirst())
				return other.score.CompareTo(score);

			return this.score.CompareTo(other.score);
		}
	}
}
