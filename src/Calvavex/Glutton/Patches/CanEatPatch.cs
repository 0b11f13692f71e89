/*
 * Harmony patches on Player that raise the food cap to a count supplied by GluttonPlugin and
 * change when food may be eaten. Two transpilers rewrite CanEat and EatFood, replacing a constant
 * 3 that follows a List<Player.Food>.Count call with a call to GluttonPlugin.GetMaxSlots. A CanEat
 * postfix then replaces the result: it allows eating below the cap, and at the cap allows only a
 * food already in the list that is nearly spent or can be eaten again. An EatFood postfix
 * refreshes a matching entry or appends a new one while there is room, and an Awake postfix writes
 * the cap into Player.m_maxFoods by reflection when that field is writable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;

namespace Calvavex.Glutton.Patches
{

    [HarmonyPatch(typeof(Player), "CanEat")]
    public static class CanEatPatch
    {

        [HarmonyPostfix]
        private static void Postfix(Player __instance, ItemDrop.ItemData item, ref bool __result)
        {
            // This postfix runs after the transpiled CanEat body and overwrites __result in every
            // branch except an item with no name.
            int maxSlots = GluttonPlugin.MaxFoodSlots;

            // If total foods < maxSlots, allow.
            if (__instance.m_foods.Count < maxSlots)
            {
                __result = true;
                return;
            }

            // With the slots full, allow a refresh if:
            //    - the food is already almost finished by percentage, OR
            //    - you could eat that food again.
            float cutoff = GluttonPlugin.GetConfigPercentage();
            string itemName = item?.m_shared?.m_name;
            // A null or empty item name leaves the result the original CanEat produced.
            if (string.IsNullOrEmpty(itemName)) return;

            foreach (var food in __instance.m_foods)
            {
                if (food?.m_item?.m_shared?.m_name != itemName) continue;

                // The percentage runs from 0 to 100 and the cutoff is compared on that scale, e.g.
                // a burn time of 1200 with m_time 300 gives 25, which passes a cutoff of 30.
                if (GetTimeRemainingPercent(food) <= cutoff || food.CanEatAgain())
                {
                    __result = true;
                    return;
                }
            }

            // At the cap, any item with no matching entry, or whose entries all fail both tests,
            // is refused even if the original method allowed it.
            __result = false;
        }

        private static float GetTimeRemainingPercent(Player.Food food)
        {
            // Missing item data counts as a burn time of zero.
            float burnTime = food?.m_item?.m_shared?.m_foodBurnTime ?? 0f;
            // A zero or negative burn time reports 0 percent, so such a food passes any cutoff of
            // zero or more.
            if (burnTime <= 0f) return 0f;

            float remaining = food.m_time;
            if (remaining < 0f) remaining = 0f;
            // m_time is clamped to the range 0 to burnTime, so a value of 1500 against a burn time
            // of 1200 reports 100 rather than 125.
            if (remaining > burnTime) remaining = burnTime;

            return 100f * (remaining / burnTime);
        }
    }

    [HarmonyPatch(typeof(Player), "CanEat")]
    public static class CanEat_MaxFoodSlots_Transpiler
    {
        /// <summary>
        /// Resolved once when the class loads and emitted in place of the constant, so the cap is
        /// read each time the patched code runs.
        /// </summary>
        private static readonly System.Reflection.MethodInfo GetMaxSlotsMI =
            AccessTools.Method(typeof(GluttonPlugin), nameof(GluttonPlugin.GetMaxSlots));

        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var listCountGetter = AccessTools.PropertyGetter(typeof(List<Player.Food>), nameof(List<Player.Food>.Count));
            // sawCount opens a window after each Count call; it stays open until a Ldc_I4_3 is
            // rewritten or an unconditional or boolean branch is seen.
            var sawCount = false;
            var replaced = 0;

            foreach (var instr in instructions)
            {
                // Calls matches a call or callvirt to the getter, and the getter instruction
                // itself is passed through unchanged.
                if (instr.Calls(listCountGetter))
                {
                    sawCount = true;
                    yield return instr;
                    continue;
                }

                // rewrite ldc.i4.3 right after List<Food>.Count
                if (sawCount && instr.opcode == OpCodes.Ldc_I4_3)
                {
                    replaced++;
                    sawCount = false;
                    yield return new CodeInstruction(OpCodes.Call, GetMaxSlotsMI); // replace constant with runtime max
                    continue;
                }

                // reset window if we wandered too far
                if (sawCount && (instr.opcode == OpCodes.Br || instr.opcode == OpCodes.Brtrue || instr.opcode == OpCodes.Brfalse))
                    sawCount = false;

                yield return instr;
            }

            // The log runs only after every instruction has been yielded, that is when Harmony has
            // enumerated the whole sequence.
            if (replaced == 0)
                GluttonPlugin.Log("CanEat transpiler: food cap pattern not found; transpiler skipped.", BepInEx.Logging.LogLevel.Warning, 0u);
            else
                GluttonPlugin.Log($"CanEat transpiler: replaced {replaced} cap constant(s).", BepInEx.Logging.LogLevel.Info, 1u);
        }
    }

    [HarmonyPatch(typeof(Player), "EatFood")]
    public static class EatFoodEffectPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance, ItemDrop.ItemData item)
        {
            int maxSlots = GluttonPlugin.MaxFoodSlots;

            // If already eaten, refresh (updated foods)
            foreach (var f in __instance.m_foods)
                if (f.m_item.m_shared.m_name == item.m_shared.m_name) {
                    // An entry that cannot be eaten again is left as it is, and the method still
                    // returns below.
                    if (f.CanEatAgain()) {
                        // Time, health, stamina and eitr are reset to the item's full values, not
                        // added to what remains.
                        f.m_time = item.m_shared.m_foodBurnTime;
                        f.m_health = item.m_shared.m_food;
                        f.m_stamina = item.m_shared.m_foodStamina;
                        f.m_eitr = item.m_shared.m_foodEitr;
                        // Called with zero elapsed time right after the entry changes.
                        __instance.UpdateFood(0f, true);
                    }

                    // A name match ends the method whether or not it refreshed, so the same food
                    // is never added twice.
                    return; // already exists
                }

            // Otherwise add if space
            if (__instance.m_foods.Count >= maxSlots) return;

            // Reached only when no entry has this name and the list holds fewer than the cap, with
            // every value set to the item's full amounts.
            var newFood = new Player.Food {
                m_name = item.m_shared.m_name,
                m_item = item,
                m_time = item.m_shared.m_foodBurnTime,
                m_health = item.m_shared.m_food,
                m_stamina = item.m_shared.m_foodStamina,
                m_eitr = item.m_shared.m_foodEitr,
            };

            __instance.m_foods.Add(newFood);
            __instance.UpdateFood(0f, true);
        }
    }

    [HarmonyPatch(typeof(Player), "EatFood")]
    public static class EatFoodPatch
    {
        private static readonly System.Reflection.MethodInfo GetMaxSlotsMI =
            AccessTools.Method(typeof(GluttonPlugin), nameof(GluttonPlugin.GetMaxSlots));

        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // Same pattern as the CanEat transpiler: each Ldc_I4_3 that follows a Count call
            // before any Br, Brtrue or Brfalse becomes a call to GetMaxSlots.
            var listCountGetter = AccessTools.PropertyGetter(typeof(List<Player.Food>), nameof(List<Player.Food>.Count));
            var sawCount = false;
            var replaced = 0;

            foreach (var instr in instructions)
            {
                if (instr.Calls(listCountGetter))
                {
                    sawCount = true;
                    yield return instr;
                    continue;
                }

                // rewrite ldc.i4.3 right after List<Food>.Count
                if (sawCount && instr.opcode == OpCodes.Ldc_I4_3)
                {
                    replaced++;
                    sawCount = false;
                    yield return new CodeInstruction(OpCodes.Call, GetMaxSlotsMI); // replace constant with runtime max
                    continue;
                }

                // reset window if we wandered too far
                if (sawCount && (instr.opcode == OpCodes.Br || instr.opcode == OpCodes.Brtrue || instr.opcode == OpCodes.Brfalse))
                    sawCount = false;

                yield return instr;
            }

            // A missing pattern leaves EatFood unchanged apart from the postfix above.
            if (replaced == 0)
                GluttonPlugin.Log("EatFoodPatch: food cap pattern not found; transpiler skipped.", BepInEx.Logging.LogLevel.Warning, 0u);
            else
                GluttonPlugin.Log($"EatFoodPatch: replaced {replaced} cap constant(s).", BepInEx.Logging.LogLevel.Info, 1u);
        }
    }

    [HarmonyPatch(typeof(Player))]
    public static class FoodLimitPatch
    {
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void Postfix(Player __instance)
        {
            // Set Player.m_maxFoods
            var maxSlots = GluttonPlugin.MaxFoodSlots;

            // The flags cover static and instance, public and non-public fields, so the lookup
            // finds m_maxFoods whatever its declaration.
            var fi = typeof(Player).GetField("m_maxFoods",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.Public  | System.Reflection.BindingFlags.NonPublic);
            if (fi == null)
            {
                GluttonPlugin.Log("FoodLimitPatch: m_maxFoods field not found; skipping.", BepInEx.Logging.LogLevel.Debug, 1u);
                return;
            }
            // A const field has no storage to write and a readonly one is not meant to change
            // after construction, so either is left alone.
            if (fi.IsLiteral || fi.IsInitOnly)
            {
                GluttonPlugin.Log("FoodLimitPatch: m_maxFoods is const/readonly; not setting via reflection.", BepInEx.Logging.LogLevel.Info, 0u);
                return;
            }

            // A static field is written with a null target and an instance field on the player
            // just created; any exception is logged as a warning rather than stopping Awake.
            try { if (fi.IsStatic) fi.SetValue(null, maxSlots); else fi.SetValue(__instance, maxSlots); }
            catch (Exception ex) { GluttonPlugin.Log($"FoodLimitPatch: failed to set m_maxFoods: {ex.GetType().Name}: {ex.Message}", BepInEx.Logging.LogLevel.Warning, 0u); }
        }
    }
}
