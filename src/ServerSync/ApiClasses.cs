/*
 * Config wrappers for server sync. SyncedConfigEntry forwards Value to a BepInEx entry.
 * CustomSyncedValue keeps a typed value in its base's boxed slot. Each AssignLocalValue either
 * writes the live value or stores the value in LocalBaseValue instead.
 */
using HarmonyLib;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
abstract class OwnConfigEntryBase
{
	public object? LocalBaseValue;
	public bool SynchronizedConfig = true;

	public abstract BepInEx.Configuration.ConfigEntryBase? BaseConfig { get; }
}

[PublicAPI]
class SyncedConfigEntry<T> : OwnConfigEntryBase
{
	public readonly BepInEx.Configuration.ConfigEntry<T> SourceConfig;

	public SyncedConfigEntry(BepInEx.Configuration.ConfigEntry<T> sourceConfig) => SourceConfig = sourceConfig;

	public override BepInEx.Configuration.ConfigEntryBase BaseConfig => SourceConfig;

	public T Value
	{
		get => SourceConfig.Value;
		set => SourceConfig.Value = value;
	}

	public void AssignLocalValue(T value)
	{
		// A non-null LocalBaseValue means a local value is being held aside, so the new value
		// replaces it instead of the live value.
		if (LocalBaseValue == null)
		{
			Value = value;
		}
		else
		{
			LocalBaseValue = value;
		}
	}
}

[PublicAPI]
sealed class CustomSyncedValue<T> : CustomSyncedValueBase
{
	public T Value
	{
		// Reading unboxes the stored object to T.
		get => (T)BoxedValue!;
		set => BoxedValue = value;
	}

	/// <summary>
	/// The base receives typeof(T), and the initial value defaults to default(T) when omitted.
	/// </summary>
	public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default!, int priority = 0) : base(configSync, identifier, typeof(T), priority)
	{
		Value = value;
	}

	public void AssignLocalValue(T value)
	{
		// Only when the local side owns the value is it written live. Otherwise it goes to
		// LocalBaseValue.
		if (localIsOwner)
		{
			Value = value;
		}
		else
		{
			LocalBaseValue = value;
		}
	}
}

/// <summary>
///     Applied on a configuration to set specific attributes for the BepInEx configuration manager.
///     <br /><br />
///     See <see href="https://github.com/BepInEx/BepInEx.ConfigurationManager" />
/// </summary>
internal class ConfigurationManagerAttributes
{
	[UsedImplicitly] public bool? ReadOnly = false;
}
