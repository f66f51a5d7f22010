/*
 * Stand-in for the game itself, which can't be had here: a map record (EntityData), a room, the
 * session's flags, the level, the player that enters and leaves triggers, and the lightning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>
/// One map record: the id of its entity, its position in the room, its size and its attributes.
/// A value may be typed or text, as a map holds it.
/// </summary>
public class EntityData {
    public string Name;
    public Vector2 Position;
    public int Width;
    public int Height;
    public Dictionary<string, object> Values = new();

    public string Attr(string key, string defaultValue) => Get(key, defaultValue, value => Convert.ToString(value, CultureInfo.InvariantCulture));

    public float Float(string key, float defaultValue) => Get(key, defaultValue, value => Convert.ToSingle(value, CultureInfo.InvariantCulture));

    public bool Bool(string key, bool defaultValue) => Get(key, defaultValue, value => Convert.ToBoolean(value, CultureInfo.InvariantCulture));

    public T Enum<T>(string key, T defaultValue) where T : struct, Enum =>
        Get(key, defaultValue, value => System.Enum.TryParse(value.ToString(), true, out T parsed) ? parsed : defaultValue);

    private T Get<T>(string key, T defaultValue, Func<object, T> convert) =>
        Values.TryGetValue(key, out var value) && value != null ? convert(value) : defaultValue;
}

/// <summary>One room: its bounds in world pixels and its map records.</summary>
public class LevelData {
    public Rectangle Bounds;
    public List<EntityData> Entities = new();
}

public class Session {
    private readonly HashSet<string> flags = new();

    public LevelData LevelData { get; }

    public Session(LevelData levelData) {
        LevelData = levelData;
    }

    public bool GetFlag(string flag) => flags.Contains(flag);

    public void SetFlag(string flag) {
        flags.Add(flag);
    }
}

public class Level : Scene {
    public Session Session { get; }
    public Camera Camera { get; } = new Camera(320, 180);

    /// <summary>The camera starts on the room's top-left corner, showing 320 x 180 pixels.</summary>
    public Level(Session session) {
        Session = session;
        Camera.Position = new Vector2(session.LevelData.Bounds.Left, session.LevelData.Bounds.Top);
    }
}

public class Player : Entity {
    public bool JustRespawned;
    private readonly HashSet<Trigger> inside = new();

    public Player(Vector2 position) {
        Position = position;
        Collider = new Hitbox(8, 11);
    }

    /// <summary>
    /// Enters a trigger on the frame it comes to overlap it, stays in it on each later frame it
    /// still does, and leaves it on the frame it stops.
    /// </summary>
    public override void Update() {
        foreach (var trigger in Scene.Tracker.GetEntities<Trigger>()) {
            if (CollideCheck(trigger)) {
                if (inside.Add(trigger))
                    trigger.OnEnter(this);
                else
                    trigger.OnStay(this);
            } else if (inside.Remove(trigger)) {
                trigger.OnLeave(this);
            }
        }
    }
}

public class Lightning : Entity {
    public Lightning(Vector2 position, int width, int height) {
        Position = position;
        Collider = new Hitbox(width, height);
    }
}

public class Trigger : Entity {
    public Trigger(EntityData data, Vector2 offset) {
        Position = data.Position + offset;
        Collider = new Hitbox(data.Width, data.Height);
    }

    public virtual void OnEnter(Player player) {
    }

    public virtual void OnStay(Player player) {
    }

    public virtual void OnLeave(Player player) {
    }
}
