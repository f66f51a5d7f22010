/*
 * Two map triggers drive the tracked lightning wall. The safe zone stalls the wall on every frame
 * the player stays inside and releases it when the player leaves. The speed-up zone adds its speed
 * to the wall once per entry. Both do nothing when the room has no wall.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.WelsaNo.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.WelsaNo.Triggers {
    [CustomEntity("WelsaNo/WallOfDeathSafeZone")]
    public class WallOfDeathSafeZone : Trigger {
        public WallOfDeathSafeZone(EntityData data, Vector2 offset) : base(data, offset) { }

        public override void OnStay(Player player) {
            Scene.Tracker.GetEntity<ElectricWallOfDeath>()?.Stall();
        }

        public override void OnLeave(Player player) {
            Scene.Tracker.GetEntity<ElectricWallOfDeath>()?.Move();
        }
    }

    [CustomEntity("WelsaNo/WallOfDeathSpeedUp")]
    public class WallOfDeathSpeedUp : Trigger {
        public float speed;
        
        public WallOfDeathSpeedUp(EntityData data, Vector2 offset) : base(data, offset) {
            // Added to the wall's speed on every entry, so the default of 1 raises it by 1 pixel
            // per second.
            speed = data.Float("speed", 1);
        }

        public override void OnEnter(Player player) {
            Scene.Tracker.GetEntity<ElectricWallOfDeath>()?.SpeedUp(speed);
        }
    }

}
