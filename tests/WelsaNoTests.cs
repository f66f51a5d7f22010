/*
 * Tests of the mod as the host runs it: the module loaded and the rooms built through the
 * stand-in loader in stubs/, and each frame one scene update at 60 frames a second.
 */
using System.Collections.Generic;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.WelsaNo;
using Celeste.Mod.WelsaNo.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;
using static Celeste.Mod.WelsaNo.Entities.ElectricWallOfDeath;

namespace WelsaNo.Tests;

/// <summary>
/// Every call to LoadModule adds another module to the loader's static list; EntityType looks only
/// at distinct assemblies, so the repeats still resolve each id to one class.
/// </summary>
public class WelsaNoTests {
    // A 400 x 200 room, so that its size differs from the 320 x 180 camera's. Each zone is
    // 40 x 40 at the room's corner, so the player is inside it at InZone.
    private static readonly Rectangle Bounds = new(640, 360, 400, 200);
    /// <summary>
    /// InZone puts the player's 8 x 11 hitbox at 650..658 x 370..381, inside a zone recorded at (0,
    /// 0), which spans 640..680 x 360..400. Outside, at y 500, overlaps no zone in these rooms.
    /// </summary>
    private static readonly Vector2 InZone = new(650, 370), Outside = new(700, 500);

    /// <summary>
    /// Every record is 40 x 40, the wall's included, and a record with no values gets an empty map.
    /// </summary>
    private static EntityData Record(string id, float x, float y, Dictionary<string, object> values = null) =>
        new() { Name = id, Position = new Vector2(x, y), Width = 40, Height = 40, Values = values ?? new() };

    /// <summary>
    /// With the room's offset added, the wall's record lies at world (800, 450), the point that the
    /// SpawnFromEntity cases start from.
    /// </summary>
    private static EntityData Wall(Dictionary<string, object> values = null) => Record("WelsaNo/ElectricWallOfDeath", 160, 90, values);

    /// <summary>
    /// The module is loaded before the level is built, because LoadLevel looks up the entity
    /// classes only among loaded modules.
    /// </summary>
    private static Level Room(params EntityData[] records) {
        Everest.LoadModule<WelsaNoModule>();
        var room = new LevelData { Bounds = Bounds };
        room.Entities.AddRange(records);
        return Everest.LoadLevel(room);
    }

    /// <summary>
    /// The player is added after the room's entities, so it reacts to triggers after the wall has
    /// updated in each frame.
    /// </summary>
    private static Player AddPlayer(Level level, Vector2 at) {
        var player = new Player(at) { JustRespawned = true };
        level.Add(player);
        return player;
    }

    private static void Frames(Scene scene, int count) {
        for (var i = 0; i < count; i++)
            scene.Update();
    }

    /// <summary>
    /// Call this only after a spawn; before one, GetEntity returns null and reading Position
    /// throws.
    /// </summary>
    private static Vector2 LightningAt(Level level) => level.Tracker.GetEntity<Lightning>().Position;

    /// <summary>Runs frames until the wall leaves the state, at most a second of them.</summary>
    private static void RunWhile(Level level, ElectricWallState state) {
        // The loop stops after 60 frames even if the state has not changed, so a stuck wall fails
        // the next assertion rather than hanging the test.
        for (var i = 0; i < 60 && level.Tracker.GetEntity<ElectricWallOfDeath>().state == state; i++)
            level.Update();
    }

    [Fact]
    public void ModuleLoadsAsTheHostLoadsIt() {
        var module = Everest.LoadModule<WelsaNoModule>();

        Assert.Same(module, WelsaNoModule.Instance);
        Assert.IsType<WelsaNoModuleSettings>(WelsaNoModule.Settings);
        Assert.IsType<WelsaNoModuleSession>(WelsaNoModule.Session);
        Assert.IsType<WelsaNoModuleSaveData>(WelsaNoModule.SaveData);
    }

    [Fact]
    public void WallWaitsForItsFlagThenSpawnsSlidesHoldsInGraceAndMovesWhileThereIsAPlayer() {
        var level = Room(Wall(new() { ["spawnFlag"] = "go", ["initialSpeed"] = "30" }));
        var wall = level.Tracker.GetEntity<ElectricWallOfDeath>();
        var player = AddPlayer(level, Outside);

        // Without its flag, ten frames leave the wall waiting and no lightning in the scene.
        Frames(level, 10);
        Assert.Equal(ElectricWallState.WaitingToSpawn, wall.state);
        Assert.Null(level.Tracker.GetEntity<Lightning>());

        level.Session.SetFlag("go");
        // The lightning appears on the same frame the flag is seen, one room-border width left of
        // the room: 640 - 336 = 304 and 360 - 8 = 352.
        level.Update();
        Assert.Equal(ElectricWallState.Spawning, wall.state);
        Assert.Equal(new Vector2(304, 352), LightningAt(level));
        Assert.Single(level.Tracker.GetEntities<Lightning>());

        RunWhile(level, ElectricWallState.Spawning);
        Assert.Equal(ElectricWallState.Grace, wall.state);
        // The expected range ends 8 pixels past the spawn point at 312, and allows up to 16/60 of
        // a pixel beyond that.
        Assert.InRange(LightningAt(level).X, 312, 312 + 16f / 60);

        // While the player is still just respawned, the wall stays in Grace.
        Frames(level, 30);
        Assert.Equal(ElectricWallState.Grace, wall.state);

        // A single frame after the flag is cleared, the wall starts moving.
        player.JustRespawned = false;
        level.Update();
        Assert.Equal(ElectricWallState.Moving, wall.state);
        var x = LightningAt(level).X;
        Frames(level, 60);
        // 60 frames at 30 pixels a second move the lightning 30 pixels.
        Assert.Equal(x + 30, LightningAt(level).X, 0.01);

        // With no player left in the scene, the lightning stays where it is.
        player.RemoveSelf();
        Frames(level, 60);
        Assert.Equal(x + 30, LightningAt(level).X, 0.01);
    }

    [Theory]
    [InlineData(ElectricWallDirection.LeftToRight, ElectricWallSpawnMode.SpawnFromBorder, 304, 352)]
    [InlineData(ElectricWallDirection.LeftToRight, ElectricWallSpawnMode.SpawnFromEntity, 464, 352)]
    [InlineData(ElectricWallDirection.LeftToRight, ElectricWallSpawnMode.SpawnFromCameraBounds, 364, 352)]
    [InlineData(ElectricWallDirection.RightToLeft, ElectricWallSpawnMode.SpawnFromBorder, 1040, 352)]
    [InlineData(ElectricWallDirection.RightToLeft, ElectricWallSpawnMode.SpawnFromEntity, 800, 352)]
    [InlineData(ElectricWallDirection.RightToLeft, ElectricWallSpawnMode.SpawnFromCameraBounds, 1020, 352)]
    [InlineData(ElectricWallDirection.TopToBottom, ElectricWallSpawnMode.SpawnFromBorder, 632, 164)]
    [InlineData(ElectricWallDirection.TopToBottom, ElectricWallSpawnMode.SpawnFromEntity, 632, 254)]
    [InlineData(ElectricWallDirection.TopToBottom, ElectricWallSpawnMode.SpawnFromCameraBounds, 632, 174)]
    [InlineData(ElectricWallDirection.BottomToTop, ElectricWallSpawnMode.SpawnFromBorder, 632, 560)]
    [InlineData(ElectricWallDirection.BottomToTop, ElectricWallSpawnMode.SpawnFromEntity, 632, 450)]
    [InlineData(ElectricWallDirection.BottomToTop, ElectricWallSpawnMode.SpawnFromCameraBounds, 632, 550)]
    public void WallSizesItselfStartsFromItsSpawnModeAndSweepsAlongItsDirection(ElectricWallDirection direction, ElectricWallSpawnMode spawnMode, float x, float y) {
        // Built as the loader builds a room, but with the camera moved off the room's corner first.
        var level = new Level(new Session(new LevelData { Bounds = Bounds }));
        // The camera is moved off the room's corner so that the camera-bounds starts differ from
        // the border starts: LeftToRight gives 700 - 336 = 364, and RightToLeft gives 700 + 320 =
        // 1020.
        level.Camera.Position = new Vector2(700, 370);
        // The wall is built directly with the room's corner as the offset, because the loader
        // would build the level before the camera could be moved.
        var wall = new ElectricWallOfDeath(Wall(new() {
            ["direction"] = direction.ToString(), ["spawnMode"] = spawnMode.ToString(), ["moveImmediately"] = "true", ["initialSpeed"] = "60",
        }), new Vector2(Bounds.Left, Bounds.Top));
        level.Add(wall);
        AddPlayer(level, Outside);

        var horizontal = direction is ElectricWallDirection.LeftToRight or ElectricWallDirection.RightToLeft;
        // The expected size is the camera's extent along the sweep and the room's extent across
        // it, each plus 16. Horizontal gives 320 + 16 = 336 and 200 + 16 = 216; vertical gives 400
        // + 16 = 416 and 180 + 16 = 196.
        Assert.Equal(horizontal ? new Vector2(336, 216) : new Vector2(416, 196), new Vector2(wall.Collider.Width, wall.Collider.Height));

        // With no flag it spawns on the first frame; with moveImmediately the respawn holds it
        // no longer than a frame, so after 8 pixels of slide it moves 60 pixels in a second.
        level.Update();
        // The expected starts put the lightning wholly before the start line for the forward
        // directions (border TopToBottom 360 - 196 = 164) and on the line for the reverse ones
        // (border BottomToTop 560). Across the sweep it sits 8 pixels outside the room (632 or
        // 352).
        Assert.Equal(new Vector2(x, y), LightningAt(level));
        RunWhile(level, ElectricWallState.Spawning);
        // This extra frame covers the one-frame respawn hold.
        level.Update();
        Frames(level, 60);
        var step = direction switch {
            ElectricWallDirection.LeftToRight => Vector2.UnitX,
            ElectricWallDirection.RightToLeft => -Vector2.UnitX,
            ElectricWallDirection.TopToBottom => Vector2.UnitY,
            _ => -Vector2.UnitY,
        };
        // Projecting onto the sweep direction gives the distance travelled, 8 pixels of slide plus
        // 60 of movement, which is 68.
        Assert.InRange(Vector2.Dot(LightningAt(level) - new Vector2(x, y), step), 68, 68 + 16f / 60 + 0.01f);
    }

    [Fact]
    public void WallRemovesItselfOutsideALevel() {
        // A plain Scene rather than a Level.
        var scene = new Scene();
        var wall = new ElectricWallOfDeath(Wall(), Vector2.Zero);

        scene.Add(wall);

        // Once added to a scene that is not a Level, the wall is at once out of the scene and out
        // of its tracker.
        Assert.Null(wall.Scene);
        Assert.Null(scene.Tracker.GetEntity<ElectricWallOfDeath>());
    }

    [Fact]
    public void WallBuiltInCodeReadsAsTheSameMapRecord() {
        // The arguments, in order, are spawn flag, moveImmediately, spawn mode, direction and
        // initial speed.
        var coded = new ElectricWallOfDeath("go", true, ElectricWallSpawnMode.SpawnFromEntity, ElectricWallDirection.BottomToTop, 12.5f);
        // "True" passes because Convert.ToBoolean ignores case, and "12.5" is read with the
        // invariant culture.
        var mapped = new ElectricWallOfDeath(Record("WelsaNo/ElectricWallOfDeath", 0, 0, new() {
            ["spawnFlag"] = "go", ["moveImmediately"] = "True", ["spawnMode"] = "SpawnFromEntity", ["direction"] = "BottomToTop", ["initialSpeed"] = "12.5",
        }), Vector2.Zero);

        // Comparing tuples checks all six fields at once, the position from the zero offset
        // included.
        Assert.Equal((mapped.spawnFlag, mapped.moveImmediately, mapped.spawnMode, mapped.direction, mapped.speed, mapped.Position),
            (coded.spawnFlag, coded.moveImmediately, coded.spawnMode, coded.direction, coded.speed, coded.Position));
    }

    [Fact]
    public void SafeZoneStallsAMovingWallWhileThePlayerIsInsideAndReleasesItOnLeaving() {
        // The safe zone at (0, 0) covers the room corner where InZone falls.
        var level = Room(Wall(new() { ["moveImmediately"] = "true" }), Record("WelsaNo/WallOfDeathSafeZone", 0, 0));
        var wall = level.Tracker.GetEntity<ElectricWallOfDeath>();
        var player = AddPlayer(level, Outside);
        // The three waits take the wall through spawning and grace until it is moving.
        RunWhile(level, ElectricWallState.WaitingToSpawn);
        RunWhile(level, ElectricWallState.Spawning);
        RunWhile(level, ElectricWallState.Grace);

        // The entering frame calls OnEnter; the stall comes with OnStay on the next one.
        player.Position = InZone;
        Frames(level, 2);
        Assert.Equal(ElectricWallState.Stalled, wall.state);
        var x = LightningAt(level).X;
        Frames(level, 30);
        // Exact equality holds because a stalled wall does not move at all.
        Assert.Equal(x, LightningAt(level).X);

        player.Position = Outside;
        // One frame after the player leaves, the wall is moving again.
        level.Update();
        Assert.Equal(ElectricWallState.Moving, wall.state);
    }

    [Fact]
    public void SafeZoneLeavesAWallThatIsNotMovingAndDoesNothingWithNoWall() {
        // The flag is never set, so the wall is still waiting when the player enters and leaves
        // the zone.
        var level = Room(Wall(new() { ["spawnFlag"] = "go" }), Record("WelsaNo/WallOfDeathSafeZone", 0, 0));
        // This room has a zone and no wall; the loop only has to run through it without throwing.
        var empty = Room(Record("WelsaNo/WallOfDeathSafeZone", 0, 0));
        foreach (var room in new[] { level, empty }) {
            var player = AddPlayer(room, InZone);
            Frames(room, 5);
            player.Position = Outside;
            room.Update();
        }
        Assert.Equal(ElectricWallState.WaitingToSpawn, level.Tracker.GetEntity<ElectricWallOfDeath>().state);
    }

    [Fact]
    public void SpeedUpZoneAddsItsSpeedOnEachEntry() {
        // The second zone has no speed attribute, and its entry adds 1 (65 to 66).
        var level = Room(Wall(new() { ["initialSpeed"] = "5" }),
            Record("WelsaNo/WallOfDeathSpeedUp", 0, 0, new() { ["speed"] = "30" }),
            Record("WelsaNo/WallOfDeathSpeedUp", 200, 0));
        var wall = level.Tracker.GetEntity<ElectricWallOfDeath>();
        var player = AddPlayer(level, InZone);

        // Ten frames spent inside add the zone's speed only once: 5 + 30 = 35.
        Frames(level, 10);
        Assert.Equal(35, wall.speed);
        player.Position = Outside;
        level.Update();
        player.Position = InZone;
        // Leaving and entering again counts as a new entry: 35 + 30 = 65.
        level.Update();
        Assert.Equal(65, wall.speed);

        // At (850, 370) the player is inside the second zone (840..880) and has left the first one
        // in the same move.
        player.Position = InZone + new Vector2(200, 0);
        Frames(level, 10);
        Assert.Equal(66, wall.speed);
    }
}
