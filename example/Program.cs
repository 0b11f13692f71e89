// The host: does BepInEx's part (creates the plug-in, which wakes as it is added) and the game's
// (the local player and its frames), then acts out the lines of standard input.
using System;
using System.IO;
using System.Linq;
using Calvavex.Glutton;
using UnityEngine;

new GameObject("BepInEx").AddComponent<GluttonPlugin>();
Player player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
Inventory inventory = player.GetInventory();

void Frame(float dt) {
	player.Update();
	player.UpdateFood(dt, false);
}

for (string line; (line = System.Console.ReadLine()) != null;) {
	string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	if (words.Length == 0) continue;
	ItemDrop.ItemData item = words.Length > 1 ? inventory.GetItem(words[1]) : null;
	switch (words[0]) {
		case "give":
			float[] values = words[2..6].Select(float.Parse).ToArray();
			inventory.GetAllItems().Add(new ItemDrop.ItemData {
				m_stack = int.Parse(words[6]),
				m_shared = { m_name = words[1], m_food = values[0], m_foodStamina = values[1], m_foodEitr = values[2], m_foodBurnTime = values[3] }
			});
			break;
		case "eat":
			bool ate = item != null && player.EatFood(item);
			if (ate && --item.m_stack == 0) inventory.RemoveItem(item);
			System.Console.WriteLine(ate ? $"ate {words[1]}" : $"can't eat {words[1]}");
			break;
		case "press":
			Input.keyDown = Enum.Parse<KeyCode>(words[1]);
			Frame(0f);
			Input.keyDown = KeyCode.None;
			break;
		case "wait":
			Frame(float.Parse(words[1]));
			break;
		case "status":
			foreach (Player.Food food in player.m_foods)
				System.Console.WriteLine($"slot {food.m_name}: {food.m_time:0.#}s left, health {food.m_health:0.#}, stamina {food.m_stamina:0.#}, eitr {food.m_eitr:0.#}");
			player.GetTotalFoodValue(out float hp, out float stamina, out float eitr);
			System.Console.WriteLine($"total: health {hp:0.#}, stamina {stamina:0.#}, eitr {eitr:0.#}");
			foreach (ItemDrop.ItemData stack in inventory.GetAllItems())
				System.Console.WriteLine($"inventory: {stack.m_shared.m_name} x{stack.m_stack}");
			break;
		// The network: as a server, a peer joins and what it is sent goes to a file; as a client,
		// what a server sent is read from one.
		case "server":
			new ZNet { m_isServer = true }.Awake();
			ZRoutedRpc.instance.Register(GluttonPlugin.ModGUID, (_, package) => File.WriteAllBytes(words[1], package.GetArray()));
			ZRoutedRpc.instance.m_onNewPeer(1L);
			break;
		case "join":
			new ZNet().Awake();
			ZRoutedRpc.instance.InvokeRoutedRPC(0L, GluttonPlugin.ModGUID, new ZPackage(File.ReadAllBytes(words[1])));
			break;
		case "leave":
			ZNet.instance.Shutdown();
			break;
		default:
			System.Console.WriteLine($"unknown action: {line}");
			break;
	}
}
