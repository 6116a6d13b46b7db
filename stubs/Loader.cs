// Stand-in for the game's mod loader, which can't be had here: only the members that src/ and the
// example call. It builds a module's options menu from its settings class and saves and loads the
// settings as YAML with YamlDotNet.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using YamlDotNet.Serialization;

namespace Celeste.Mod.Entities {
    /// <summary>The map names under which the loader makes this entity (see Level.LoadCustomEntity).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute {
        public readonly string[] IDs;

        public CustomEntityAttribute(params string[] ids) {
            IDs = ids;
        }
    }
}

namespace Celeste.Mod.UI {
    public static class TextMenuExt {
        public class SubMenu : TextMenu.Item {
            public readonly List<TextMenu.Item> Items = new();

            public SubMenu(string label, bool enterOnSelect) {
                Label = label;
            }

            public SubMenu Add(TextMenu.Item item) {
                Items.Add(item);
                return this;
            }
        }
    }
}

namespace Celeste.Mod {
    public class EverestModuleSettings { }

    public class EverestModuleSession { }

    public class EverestModuleMetadata {
        public string Name;
        public Version Version;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingIgnoreAttribute : Attribute { }

    public interface IStrawberry {
        void OnCollect();
    }

    public abstract class EverestModule {
        public EverestModuleMetadata Metadata;
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;

        public abstract Type SettingsType { get; }

        public abstract Type SessionType { get; }

        public abstract void Load();

        public abstract void Unload();

        /// <summary>
        /// Builds the options menu: for each public settings property in declared order, skipping
        /// [SettingIgnore], calls Create&lt;Name&gt;Entry(TextMenu, bool) where the settings class has
        /// it, and gives a plain bool an OnOff.
        /// </summary>
        public void CreateModMenu(TextMenu menu, bool inGame) {
            foreach (PropertyInfo property in SettingsType.GetProperties()) {
                if (property.GetCustomAttribute<SettingIgnoreAttribute>() != null)
                    continue;
                MethodInfo create = SettingsType.GetMethod($"Create{property.Name}Entry", new[] { typeof(TextMenu), typeof(bool) });
                if (create != null)
                    create.Invoke(_Settings, new object[] { menu, inGame });
                else if (property.PropertyType == typeof(bool))
                    menu.Add(new TextMenu.OnOff(property.Name, (bool) property.GetValue(_Settings)).Change(on => property.SetValue(_Settings, on)));
            }
        }

        public void SaveSettings(string path) {
            File.WriteAllText(path, new SerializerBuilder().Build().Serialize(_Settings));
        }

        public void LoadSettings(string path) {
            _Settings = (EverestModuleSettings) new DeserializerBuilder().Build().Deserialize(File.ReadAllText(path), SettingsType);
        }
    }

    public static class Everest {
        /// <summary>The modules the loader has loaded.</summary>
        public static readonly List<EverestModule> Modules = new();

        public static class Loader {
            /// <summary>Whether a loaded module has that name and the same major version, at least as new.</summary>
            public static bool DependencyLoaded(EverestModuleMetadata dependency) {
                return Modules.Any(module => module.Metadata?.Name == dependency.Name
                    && module.Metadata.Version.Major == dependency.Version.Major
                    && module.Metadata.Version >= dependency.Version);
            }
        }

        public static class Events {
            public static class Player {
                /// <summary>Raised when a Player is added to a Level.</summary>
                public static event Action<global::Celeste.Player> OnSpawn;

                internal static void Spawn(global::Celeste.Player player) => OnSpawn?.Invoke(player);
            }
        }
    }

    public static class Logger {
        public static void Verbose(string tag, string text) => Log("Verbose", tag, text);

        public static void Info(string tag, string text) => Log("Info", tag, text);

        public static void Warn(string tag, string text) => Log("Warn", tag, text);

        private static void Log(string level, string tag, string text) => Console.WriteLine($"({level}) [{tag}] {text}");
    }

    public static class StrawberryRegistry {
        private static readonly List<Type> berryTypes = new() { typeof(Strawberry) };

        public static ReadOnlyCollection<Type> GetBerryTypes() => berryTypes.AsReadOnly();
    }
}
