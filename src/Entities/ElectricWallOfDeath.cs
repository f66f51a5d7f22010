/*
 * Sweeps a wall of lightning across the room. Added sizes the wall from its direction and fixes a
 * start corner from the spawn mode. Update then runs a state machine: wait for the flag, create
 * the Lightning and slide it in a few pixels, hold through a respawn grace period, then move it
 * every frame at speed. The zone triggers call Stall, Move and SpeedUp from outside, and only
 * Stall and Move check the state. Nothing advances in a frame when the scene has no player.
 */
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.WelsaNo.Entities {
    [CustomEntity("WelsaNo/ElectricWallOfDeath")]
    [Tracked(false)]
    public class ElectricWallOfDeath : Entity {
        public string spawnFlag;
        public bool moveImmediately;
        public ElectricWallSpawnMode spawnMode;
        public ElectricWallDirection direction;
        /// <summary>
        /// Only moves forward from WaitingToSpawn to Moving, except that Stall and Move switch
        /// between Moving and Stalled.
        /// </summary>
        public ElectricWallState state;
        /// <summary>
        /// Pixels per second in the Moving state; SpeedUp adds to it and nothing resets it.
        /// </summary>
        public float speed;
        
        /// <summary>
        /// Top-left corner for the Lightning, set once in Added from the room bounds, the entity
        /// position or the camera at that moment.
        /// </summary>
        private Vector2 spawnPosition;

        /// <summary>
        /// Null until Spawn runs; only the Spawning and Moving branches use it, and Update reaches
        /// them only after Spawn.
        /// </summary>
        private Lightning lightning;
        
        /// <summary>
        /// Wall thickness on a horizontal sweep; the wall starts this far outside the chosen edge,
        /// so its leading side sits on that edge.
        /// </summary>
        private const int COLLIDER_WIDTH = 336;
        private const int COLLIDER_HEIGHT = 196;
        /// <summary>
        /// Distance the wall slides in at the end of spawning, and also the overhang past each end
        /// of the wall's long side.
        /// </summary>
        private const int SPAWN_STALL_WIDTH = 8;

        public enum ElectricWallSpawnMode {
            SpawnFromBorder = 0,
            SpawnFromEntity = 1,
            SpawnFromCameraBounds = 2,
        }

        public enum ElectricWallDirection {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3,
        }

        public enum ElectricWallState {
            WaitingToSpawn = 0,
            Spawning = 1,
            Grace = 2,
            Stalled = 3,
            Moving = 4,
        }
        
        /// <summary>
        /// Builds the wall in code by packing the arguments into an EntityData under the keys the
        /// data constructor reads; with a zero offset, the position is the data's own position.
        /// </summary>
        public ElectricWallOfDeath(string spawnFlag, bool moveImmediately, ElectricWallSpawnMode spawnMode, ElectricWallDirection direction, float initialSpeed) 
            :this(new EntityData {
                Values = new Dictionary<string, object> {
                    {nameof(spawnFlag), spawnFlag},
                    {nameof(moveImmediately), moveImmediately},
                    {nameof(spawnMode), spawnMode},
                    {nameof(direction), direction},
                    {nameof(initialSpeed), initialSpeed},
                }
            }, Vector2.Zero){}

        public ElectricWallOfDeath(EntityData data, Vector2 offset) {
            // Missing keys fall back to these defaults, so an empty flag means the wall spawns at
            // once and moves at 1 pixel per second.
            speed = data.Float("initialSpeed", 1);
            spawnFlag = data.Attr(nameof(spawnFlag), "");
            spawnMode = data.Enum(nameof(spawnMode), ElectricWallSpawnMode.SpawnFromBorder);
            direction = data.Enum(nameof(direction), ElectricWallDirection.LeftToRight);
            moveImmediately = data.Bool(nameof(moveImmediately), false);
            Position = data.Position + offset;
        }

        public override void Added(Scene scene) {
            base.Added(scene);

            // The measurements below need the level's room bounds and camera, so outside a level
            // the wall removes itself.
            if (Scene is not Level level) {
                RemoveSelf();
                return;
            }

            var globalBounds = level.Session.LevelData.Bounds;

            // Make the hitboxes a bit larger than the screen to account for the wall of death's wave motion
            if (direction is ElectricWallDirection.LeftToRight or ElectricWallDirection.RightToLeft)
                Collider = new Hitbox(COLLIDER_WIDTH, globalBounds.Height + 16);
            else
                Collider = new Hitbox(globalBounds.Width + 16, COLLIDER_HEIGHT);
            
            // Each case puts the wall's trailing side on the start edge. Example, LeftToRight from
            // the border in a room with Left 0 and Top 0: spawn is (-336, -8), so the 336-wide
            // wall ends at x 0, and its 16 extra pixels of length overhang 8 above and 8 below the
            // room.
            switch (direction) {
                case ElectricWallDirection.LeftToRight:
                    switch (spawnMode) {
                        case ElectricWallSpawnMode.SpawnFromBorder:
                            spawnPosition = new Vector2(globalBounds.Left - COLLIDER_WIDTH, globalBounds.Top - SPAWN_STALL_WIDTH);
                            break;
                        case ElectricWallSpawnMode.SpawnFromEntity:
                            // Uses the wall entity's own X, so the leading edge starts where the
                            // entity was placed.
                            spawnPosition = new Vector2(Position.X - COLLIDER_WIDTH, globalBounds.Top - SPAWN_STALL_WIDTH);
                            break;
                        case ElectricWallSpawnMode.SpawnFromCameraBounds:
                            // The camera is read only once here, so later camera movement does not
                            // shift the start.
                            spawnPosition = new Vector2(level.Camera.Left - COLLIDER_WIDTH, globalBounds.Top - SPAWN_STALL_WIDTH);
                            break;
                    }
                    break;
                case ElectricWallDirection.RightToLeft:
                    switch (spawnMode) {
                        case ElectricWallSpawnMode.SpawnFromBorder:
                            // Moving left, the wall's left side starts on the right edge and the
                            // whole wall lies outside the room.
                            spawnPosition = new Vector2(globalBounds.Right, globalBounds.Top - SPAWN_STALL_WIDTH);
                            break;
                        case ElectricWallSpawnMode.SpawnFromEntity:
                            spawnPosition = new Vector2(Position.X, globalBounds.Top - SPAWN_STALL_WIDTH);
                            break;
                        case ElectricWallSpawnMode.SpawnFromCameraBounds:
                            spawnPosition = new Vector2(level.Camera.Right, globalBounds.Top - SPAWN_STALL_WIDTH);
                            break;
                    }
                    break;
                case ElectricWallDirection.TopToBottom:
                    switch (spawnMode) {
                        case ElectricWallSpawnMode.SpawnFromBorder:
                            // Vertical sweeps mirror the horizontal ones: the 196-high wall starts
                            // above the top edge, shifted 8 pixels left for the overhang.
                            spawnPosition = new Vector2(globalBounds.Left - SPAWN_STALL_WIDTH, globalBounds.Top - COLLIDER_HEIGHT);
                            break;
                        case ElectricWallSpawnMode.SpawnFromEntity:
                            spawnPosition = new Vector2(globalBounds.Left - SPAWN_STALL_WIDTH, Position.Y - COLLIDER_HEIGHT);
                            break;
                        case ElectricWallSpawnMode.SpawnFromCameraBounds:
                            spawnPosition = new Vector2(globalBounds.Left - SPAWN_STALL_WIDTH, level.Camera.Top - COLLIDER_HEIGHT);
                            break;
                    }
                    break;
                case ElectricWallDirection.BottomToTop:
                    switch (spawnMode) {
                        case ElectricWallSpawnMode.SpawnFromBorder:
                            spawnPosition = new Vector2(globalBounds.Left - SPAWN_STALL_WIDTH, globalBounds.Bottom);
                            break;
                        case ElectricWallSpawnMode.SpawnFromEntity:
                            spawnPosition = new Vector2(globalBounds.Left - SPAWN_STALL_WIDTH, Position.Y);
                            break;
                        case ElectricWallSpawnMode.SpawnFromCameraBounds:
                            spawnPosition = new Vector2(globalBounds.Left - SPAWN_STALL_WIDTH, level.Camera.Bottom);
                            break;
                    }
                    break;
            }

            state = ElectricWallState.WaitingToSpawn;
        }

        /// <summary>
        /// Runs every frame; each state checks its own exit condition, and the switch makes at most
        /// one state change per frame.
        /// </summary>
        public override void Update() {
            // Get the player
            var player = Scene.Tracker.GetEntity<Player>();
            // With no player in the scene, the wall freezes in whatever state it is in.
            if (player == null)
                return;
                
            Logger.Info(nameof(WelsaNo), !string.IsNullOrEmpty(spawnFlag) + ", " + SceneAs<Level>().Session.GetFlag(spawnFlag));
            switch (state) {
                case ElectricWallState.WaitingToSpawn:
                    // A non-empty flag delays spawning until the session flag is set, and the flag
                    // is checked every frame until then.
                    if (!string.IsNullOrEmpty(spawnFlag)) {
                        if (SceneAs<Level>().Session.GetFlag(spawnFlag)) {
                            Spawn();
                        }
                    } else {
                        Spawn();
                    }
                    break;

                // Slides at 16 pixels per second until the wall has moved SPAWN_STALL_WIDTH, so 8
                // pixels take about half a second.
                case ElectricWallState.Spawning:
                    // Move the wall to the spawn position.
                    switch (direction) {
                        case ElectricWallDirection.LeftToRight:
                            lightning.Position.X += 16f * Engine.DeltaTime;
                            if (lightning.Position.X >= spawnPosition.X + SPAWN_STALL_WIDTH)
                                state = ElectricWallState.Grace;
                            break;
                        case ElectricWallDirection.RightToLeft:
                            lightning.Position.X -= 16f * Engine.DeltaTime;
                            if (lightning.Position.X <= spawnPosition.X - SPAWN_STALL_WIDTH)
                                state = ElectricWallState.Grace;
                            break;
                        case ElectricWallDirection.TopToBottom:
                            lightning.Position.Y += 16f * Engine.DeltaTime;
                            if (lightning.Position.Y >= spawnPosition.Y + SPAWN_STALL_WIDTH)
                                state = ElectricWallState.Grace;
                            break;
                        case ElectricWallDirection.BottomToTop:
                            lightning.Position.Y -= 16f * Engine.DeltaTime;
                            if (lightning.Position.Y <= spawnPosition.Y - SPAWN_STALL_WIDTH)
                                state = ElectricWallState.Grace;
                            break;
                    }
                    break;

                case ElectricWallState.Grace:
                    // Add a grace period if the player just respawned
                    if (!player.JustRespawned || moveImmediately)
                        state = ElectricWallState.Moving;
                    break;
                case ElectricWallState.Stalled:
                    // Stall until receiving an external update.
                    break;

                // Speed applies along the sweep axis. For example, at 60 pixels per second and a
                // 1/60 s frame, the wall moves 1 pixel per frame.
                case ElectricWallState.Moving:
                    switch (direction) {
                        case ElectricWallDirection.LeftToRight:
                            lightning.Position.X += speed * Engine.DeltaTime;
                            break;
                        case ElectricWallDirection.RightToLeft:
                            lightning.Position.X -= speed * Engine.DeltaTime;
                            break;
                        case ElectricWallDirection.TopToBottom:
                            lightning.Position.Y += speed * Engine.DeltaTime;
                            break;
                        case ElectricWallDirection.BottomToTop:
                            lightning.Position.Y -= speed * Engine.DeltaTime;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Called from Update when waiting ends; switching to Spawning makes the next updates slide
        /// the new Lightning in.
        /// </summary>
        public void Spawn() {
            // Sizes the Lightning from this entity's hitbox, and the casts truncate the spawn
            // corner to whole pixels; the Lightning is a separate entity added to the level.
            lightning = new Lightning(new Vector2((int)spawnPosition.X, (int)spawnPosition.Y), (int)Collider.Width, (int)Collider.Height);
            SceneAs<Level>().Add(lightning);
            state = ElectricWallState.Spawning;
        }

        /// <summary>
        /// Takes effect only while Moving. The safe zone calls it on every frame the player stays
        /// inside, so a wall that starts moving during that time is stalled on the next call.
        /// </summary>
        public void Stall() {
            if (state == ElectricWallState.Moving)
                state = ElectricWallState.Stalled;
        }

        /// <summary>
        /// Resumes only a stalled wall; in any other state the call does nothing.
        /// </summary>
        public void Move() {
            if (state == ElectricWallState.Stalled)
                state = ElectricWallState.Moving;
        }

        /// <summary>
        /// Adds to the current speed in any state, so each call accumulates; a negative argument
        /// lowers the speed, and below zero the wall moves backward.
        /// </summary>
        public void SpeedUp(float speed) {
            this.speed += speed;
        }
    }
}
