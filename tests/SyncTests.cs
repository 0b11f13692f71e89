/*
 * Runs a server and a client in one process. Serve captures what a server sends a joining peer,
 * and Join hands a package to a fresh client ZNet. Using the plug-in's own entries and a separate
 * ConfigSync named test, the tests check that received values take over while joined and that
 * local values return on Shutdown.
 */
using BepInEx.Configuration;
using Calvavex.Glutton;
using ServerSync;
using Xunit;

public class SyncTests {
	// A server that a peer joins: what it sends is kept.
	static ZPackage Serve(string name) {
		ZPackage sent = null;
		new ZNet { m_isServer = true }.Awake();
		// This replaces the ReceiveValues handler that the Awake postfix registered, so the
		// package is captured instead of applied.
		ZRoutedRpc.instance.Register(name, (_, package) => sent = package);
		ZRoutedRpc.instance.m_onNewPeer(1L);
		ZNet.instance.Shutdown();
		return sent;
	}

	static void Join(string name, ZPackage package) {
		new ZNet().Awake();
		ZRoutedRpc.instance.InvokeRoutedRPC(0L, name, package);
	}

	static bool? ReadOnly(ConfigEntryBase config) => ((ConfigurationManagerAttributes)config.Description.Tags[0]).ReadOnly;

	[Fact]
	public void AServersSettingsAreInForceWhileJoined() {
		Game.NewPlayer();
		// Captured while MaxFoodSlots is still 5 from the config file.
		ZPackage values = Serve(GluttonPlugin.ModGUID);
		GluttonPlugin.maxFoodSlots.Value = 7;
		GluttonPlugin.logVerbosity.Value = 2;
		Join(GluttonPlugin.ModGUID, values);
		Assert.Equal(5, GluttonPlugin.MaxFoodSlots);
		Assert.True(ReadOnly(GluttonPlugin.maxFoodSlots));
		// LogVerbosity is not synchronized, so the client keeps its own 2.
		Assert.Equal(2, GluttonPlugin.logVerbosity.Value);
		ZNet.instance.Shutdown();
		Assert.Equal(7, GluttonPlugin.MaxFoodSlots);
		Assert.False(ReadOnly(GluttonPlugin.maxFoodSlots));
		GluttonPlugin.maxFoodSlots.Value = 5;
		GluttonPlugin.logVerbosity.Value = 0;
	}

	[Fact]
	public void AClientHoldsItsOwnValuesAsideUntilItLeaves() {
		Game.NewPlayer();
		ConfigSync sync = new ConfigSync("test");
		ConfigEntry<int> config = new ConfigFile("none.cfg").Bind("General", "Value", 1, new ConfigDescription(""));
		SyncedConfigEntry<int> entry = sync.AddConfigEntry(config);
		CustomSyncedValue<int> custom = new CustomSyncedValue<int>(sync, "custom", 1);

		new ZNet { m_isServer = true }.Awake();
		// No capture is registered, so the package reaches the server's own ReceiveValues, which
		// ignores it.
		ZRoutedRpc.instance.m_onNewPeer(1L);
		Assert.True(sync.IsSourceOfTruth);
		Assert.Null(entry.LocalBaseValue);
		ZNet.instance.Shutdown();

		ZPackage values = Serve("test");
		// Before joining, a local assignment sets the live value. After joining, it is held aside
		// and takes over only on Shutdown.
		entry.AssignLocalValue(2);
		custom.AssignLocalValue(2);
		Assert.Equal(2, config.Value);
		Assert.Equal(2, custom.Value);
		Join("test", values);
		Assert.False(sync.IsSourceOfTruth);
		Assert.Equal(1, config.Value);
		Assert.Equal(1, custom.Value);
		entry.AssignLocalValue(3);
		custom.AssignLocalValue(3);
		Assert.Equal(1, config.Value);
		Assert.Equal(1, custom.Value);
		ZNet.instance.Shutdown();
		Assert.Equal(3, config.Value);
		Assert.Equal(3, custom.Value);
		Assert.True(sync.IsSourceOfTruth);
	}
}
