/*
 * Keeps settings and custom values in step with a server. Each ConfigSync adds itself to a static
 * list, and when ZNet wakes, a Harmony postfix registers a routed RPC under each one's name and,
 * on a server, sends each new peer every synchronized value. A client that receives them saves its
 * own value once in LocalBaseValue, applies the server's, marks the entry read-only and stops
 * being the source of truth. The Shutdown postfix puts the saved values back. A package holds a
 * count followed by that many pairs of id and invariant-culture text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
class ConfigSync
{
	static readonly List<ConfigSync> configSyncs = new();

	public readonly string Name;
	public bool IsSourceOfTruth { get; private set; } = true;

	readonly List<OwnConfigEntryBase> allConfigs = new();
	internal readonly List<CustomSyncedValueBase> allCustomValues = new();

	public ConfigSync(string name)
	{
		Name = name;
		configSyncs.Add(this);
	}

	public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
	{
		SyncedConfigEntry<T> syncedEntry = new(configEntry);
		allConfigs.Add(syncedEntry);
		return syncedEntry;
	}

	/// <summary>
	/// For example "General/MaxFoodSlots"; a value only finds its entry when both sides bind the
	/// same section and key.
	/// </summary>
	static string Id(ConfigEntryBase config) => config.Definition.Section + "/" + config.Definition.Key;

	IEnumerable<OwnConfigEntryBase> SynchronizedConfigs => allConfigs.Where(entry => entry.SynchronizedConfig);

	// The server sends a peer that joins the values of every synchronized entry and custom value.
	void SendValues(long peer)
	{
		ZPackage package = new();
		package.Write(SynchronizedConfigs.Count() + allCustomValues.Count);
		foreach (OwnConfigEntryBase entry in SynchronizedConfigs)
		{
			package.Write(Id(entry.BaseConfig!));
			package.Write(entry.BaseConfig!.GetSerializedValue());
		}
		foreach (CustomSyncedValueBase value in allCustomValues)
		{
			package.Write(value.Identifier);
			package.Write(Convert.ToString(value.BoxedValue, CultureInfo.InvariantCulture)!);
		}
		ZRoutedRpc.instance.InvokeRoutedRPC(peer, Name, package);
	}

	// A client puts the server's values in force and holds its own aside until it leaves.
	void ReceiveValues(long sender, ZPackage package)
	{
		// A server ignores packages routed to it, so its own settings are never overwritten.
		if (ZNet.instance.IsServer()) return;

		for (int count = package.ReadInt(); count > 0; --count)
		{
			string id = package.ReadString(), value = package.ReadString();
			// An id with no match is skipped after both strings are read, so the stream stays
			// aligned for the next pair.
			if (SynchronizedConfigs.FirstOrDefault(entry => Id(entry.BaseConfig!) == id) is { BaseConfig: { } config } entry)
			{
				// ??= keeps the first local value across repeated packages, so a later server
				// value is never mistaken for the one to restore.
				entry.LocalBaseValue ??= config.BoxedValue;
				config.SetSerializedValue(value);
				SetReadOnly(config, true);
			}
			else if (allCustomValues.FirstOrDefault(custom => custom.Identifier == id) is { } custom)
			{
				custom.LocalBaseValue ??= custom.BoxedValue;
				custom.BoxedValue = Convert.ChangeType(value, custom.Type, CultureInfo.InvariantCulture);
			}
		}
		IsSourceOfTruth = false;
	}

	void ResetValues()
	{
		// Only entries that received a server value have one saved, so others keep whatever they
		// hold.
		foreach (OwnConfigEntryBase entry in allConfigs.Where(entry => entry.LocalBaseValue != null))
		{
			entry.BaseConfig!.BoxedValue = entry.LocalBaseValue;
			entry.LocalBaseValue = null;
			SetReadOnly(entry.BaseConfig, false);
		}
		foreach (CustomSyncedValueBase custom in allCustomValues.Where(custom => custom.LocalBaseValue != null))
		{
			custom.BoxedValue = custom.LocalBaseValue;
			custom.LocalBaseValue = null;
		}
		IsSourceOfTruth = true;
	}

	static void SetReadOnly(ConfigEntryBase config, bool readOnly)
	{
		foreach (ConfigurationManagerAttributes attributes in config.Description.Tags.OfType<ConfigurationManagerAttributes>())
		{
			attributes.ReadOnly = readOnly;
		}
	}

	[HarmonyPatch(typeof(ZNet), nameof(ZNet.Awake))]
	static class RegisterRpcPatch
	{
		static void Postfix(ZNet __instance)
		{
			foreach (ConfigSync configSync in configSyncs)
			{
				// Registered on clients and servers alike; on a server the handler returns at
				// once.
				ZRoutedRpc.instance.Register(configSync.Name, configSync.ReceiveValues);
				if (__instance.IsServer())
				{
					// Each peer that joins gets a fresh package built from the values current at
					// that moment.
					ZRoutedRpc.instance.m_onNewPeer += configSync.SendValues;
				}
			}
		}
	}

	[HarmonyPatch(typeof(ZNet), nameof(ZNet.Shutdown))]
	static class ResetValuesPatch
	{
		static void Postfix()
		{
			foreach (ConfigSync configSync in configSyncs)
			{
				configSync.ResetValues();
			}
		}
	}
}

[PublicAPI]
abstract class CustomSyncedValueBase
{
	public object? LocalBaseValue;
	public object? BoxedValue;
	public readonly string Identifier;
	public readonly Type Type;
	public readonly int Priority;

	readonly ConfigSync configSync;

	// Only the source of truth writes the live value.
	protected bool localIsOwner => configSync.IsSourceOfTruth;

	protected CustomSyncedValueBase(ConfigSync configSync, string identifier, Type type, int priority)
	{
		this.configSync = configSync;
		Identifier = identifier;
		Type = type;
		Priority = priority;
		configSync.allCustomValues.Add(this);
	}
}
