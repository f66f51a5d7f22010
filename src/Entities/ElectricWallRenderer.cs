/*
 * Plain entity with no components or behaviour of its own.
 */
using Monocle;

namespace Celeste.Mod.WelsaNo.Entities;

public class ElectricWallRenderer : Entity {
    public ElectricWallRenderer() {
    }
}
