/*
 * Stand-in for the game's mod loader, Everest, which can't be had here: the module base types, the
 * logger, the [CustomEntity] attribute, and the loader's part: loading a module, and building a
 * level of one room whose records become entities through the classes that name their ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod {
    public abstract class EverestModule {
        public virtual Type SettingsType => typeof(EverestModuleSettings);
        public virtual Type SessionType => typeof(EverestModuleSession);
        public virtual Type SaveDataType => typeof(EverestModuleSaveData);

        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;

        public abstract void Load();
        public abstract void Unload();
    }

    public class EverestModuleSettings {
    }

    public class EverestModuleSession {
    }

    public class EverestModuleSaveData {
    }

    public enum LogLevel {
        Verbose,
        Info,
    }

    public static class Logger {
        private static readonly Dictionary<string, LogLevel> levels = new();

        public static void SetLogLevel(string tag, LogLevel level) {
            levels[tag] = level;
        }

        /// <summary>Written to standard error unless the tag's lowest level is above Info.</summary>
        public static void Info(string tag, string text) {
            if (levels.GetValueOrDefault(tag, LogLevel.Info) <= LogLevel.Info)
                Console.Error.WriteLine($"({LogLevel.Info}) [{tag}] {text}");
        }
    }

    public static class Everest {
        private static readonly List<EverestModule> modules = new();

        /// <summary>
        /// A new instance of the module, its settings, session and save data made from its types,
        /// then its Load.
        /// </summary>
        public static T LoadModule<T>() where T : EverestModule, new() {
            var module = new T();
            module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
            module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
            module._SaveData = (EverestModuleSaveData) Activator.CreateInstance(module.SaveDataType);
            module.Load();
            modules.Add(module);
            return module;
        }

        public static void Unload(EverestModule module) {
            modules.Remove(module);
            module.Unload();
        }

        /// <summary>
        /// A level of one room: each record's entity is made by the loaded modules' class whose
        /// [CustomEntity] names its id, with the room's top-left corner as the offset.
        /// </summary>
        public static Level LoadLevel(LevelData room) {
            var level = new Level(new Session(room));
            var offset = new Vector2(room.Bounds.Left, room.Bounds.Top);
            foreach (var record in room.Entities)
                level.Add((Entity) Activator.CreateInstance(EntityType(record.Name), record, offset));
            return level;
        }

        private static Type EntityType(string id) =>
            modules.Select(module => module.GetType().Assembly).Distinct()
                .SelectMany(assembly => assembly.GetTypes())
                .FirstOrDefault(type => type.GetCustomAttribute<Entities.CustomEntityAttribute>()?.IDs.Contains(id) == true)
            ?? throw new ArgumentException($"No loaded module has an entity with the id {id}");
    }
}

namespace Celeste.Mod.Entities {
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute {
        public string[] IDs;

        public CustomEntityAttribute(params string[] ids) {
            IDs = ids;
        }
    }
}
