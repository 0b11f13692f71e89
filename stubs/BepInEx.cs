// Stand-in for the BepInEx mod loader: the plug-in base class with its config file and logger,
// config entries and the keyboard shortcut. Only what the plug-in and its host call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin(string GUID, string Name, string Version) : Attribute {
		public readonly string GUID = GUID, Name = Name;
	}

	public class BaseUnityPlugin : MonoBehaviour {
		public ConfigFile Config { get; }
		public ManualLogSource Logger { get; }

		protected BaseUnityPlugin() {
			BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
			Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
			Logger = new ManualLogSource(info.Name);
		}
	}
}

namespace BepInEx.Logging {
	public enum LogLevel { Warning, Info, Debug }

	public class ManualLogSource(string sourceName) {
		public void Log(LogLevel level, object data) => System.Console.WriteLine($"[{level}: {sourceName}] {data}");
	}
}

namespace BepInEx.Configuration {
	public class ConfigFile {
		readonly Dictionary<string, string> values = new Dictionary<string, string>();

		// Reads the `key = value` lines of the file, when there is one.
		public ConfigFile(string path) {
			// This stub keys values by name alone and ignores section headers, while BepInEx looks
			// them up by section and key.
			if (!File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path)) {
				int equals = line.IndexOf('=');
				if (equals > 0) values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
			}
		}

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription) {
			ConfigEntry<T> entry = new ConfigEntry<T>(new ConfigDefinition(section, key), defaultValue, configDescription);
			if (values.TryGetValue(key, out string text)) entry.SetSerializedValue(text);
			return entry;
		}
	}

	public class ConfigDefinition(string section, string key) {
		public readonly string Section = section, Key = key;
	}

	public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) {
		public readonly AcceptableValueBase AcceptableValues = acceptableValues;
		public readonly object[] Tags = tags;
	}

	public abstract class AcceptableValueBase {
		public abstract object Clamp(object value);
	}

	public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable {
		public override object Clamp(object value) => minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
	}

	public abstract class ConfigEntryBase(ConfigDefinition definition, Type settingType, ConfigDescription description) {
		public readonly ConfigDefinition Definition = definition;
		public readonly ConfigDescription Description = description;
		public readonly Type SettingType = settingType;

		public abstract object BoxedValue { get; set; }

		public string GetSerializedValue() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);

		/// <summary>
		/// Text that does not parse throws here, whereas BepInEx logs a warning and keeps the old
		/// value.
		/// </summary>
		public void SetSerializedValue(string value) => BoxedValue = SettingType == typeof(KeyboardShortcut)
			? new KeyboardShortcut(Enum.Parse<KeyCode>(value))
			: Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase {
		T value;

		public ConfigEntry(ConfigDefinition definition, T defaultValue, ConfigDescription description) : base(definition, typeof(T), description) {
			Value = defaultValue;
		}

		public T Value {
			get => value;
			// No SettingChanged event is raised and nothing is saved, unlike BepInEx.
			set => this.value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
		}

		public override object BoxedValue {
			get => Value;
			set => Value = (T)value;
		}
	}

	public struct KeyboardShortcut(KeyCode mainKey) {
		public readonly KeyCode MainKey = mainKey;

		public bool IsDown() => Input.GetKeyDown(MainKey);

		public override string ToString() => MainKey.ToString();
	}
}
