/*
 * Stand-in for the game's Monocle engine, which can't be had here: entities with a position and a
 * hitbox, a scene that adds, removes and updates them once a frame, its tracker, and the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public class Entity {
    public Vector2 Position;
    public Collider Collider;
    public Scene Scene { get; internal set; }

    public virtual void Added(Scene scene) {
        Scene = scene;
    }

    public virtual void Update() {
    }

    public void RemoveSelf() {
        Scene?.Remove(this);
    }

    public T SceneAs<T>() where T : Scene => Scene as T;

    public bool CollideCheck(Entity other) =>
        Position.X < other.Position.X + other.Collider.Width && other.Position.X < Position.X + Collider.Width &&
        Position.Y < other.Position.Y + other.Collider.Height && other.Position.Y < Position.Y + Collider.Height;
}

public class Scene {
    private readonly List<Entity> entities = new();

    public Tracker Tracker { get; }

    public Scene() {
        Tracker = new Tracker(entities);
    }

    public void Add(Entity entity) {
        entities.Add(entity);
        entity.Added(this);
    }

    public void Remove(Entity entity) {
        entities.Remove(entity);
        entity.Scene = null;
    }

    /// <summary>
    /// One frame: each entity's Update in the order they were added. An entity added during the
    /// frame first updates on the next one.
    /// </summary>
    public void Update() {
        foreach (var entity in entities.ToArray())
            if (entity.Scene == this)
                entity.Update();
    }
}

public class Tracker {
    private readonly List<Entity> entities;

    public Tracker(List<Entity> entities) {
        this.entities = entities;
    }

    public T GetEntity<T>() where T : Entity => entities.OfType<T>().FirstOrDefault();

    public IEnumerable<T> GetEntities<T>() where T : Entity => entities.OfType<T>().ToArray();
}

[AttributeUsage(AttributeTargets.Class)]
public class TrackedAttribute : Attribute {
    public TrackedAttribute(bool inherited = false) {
    }
}

public abstract class Collider {
    public float Width;
    public float Height;
}

public class Hitbox : Collider {
    public Hitbox(float width, float height) {
        Width = width;
        Height = height;
    }
}

public static class Engine {
    /// <summary>Seconds of the current frame; the host runs 60 frames a second.</summary>
    public static float DeltaTime { get; set; } = 1f / 60;
}

public class Camera {
    public Vector2 Position;
    private readonly int width, height;

    public Camera(int width, int height) {
        this.width = width;
        this.height = height;
    }

    public float Left => Position.X;
    public float Right => Position.X + width;
    public float Top => Position.Y;
    public float Bottom => Position.Y + height;
}
