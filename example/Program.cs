/*
 * The start: does the host's part through the stand-in in stubs/. It loads the module, builds one
 * room whose wall takes the command line's key=value attributes, and plays 12 seconds at 60
 * frames a second while the player walks through the safe zone and the speed-up zone.
 */
using System;
using System.Collections.Generic;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.WelsaNo;
using Celeste.Mod.WelsaNo.Entities;
using Microsoft.Xna.Framework;
using Monocle;

// LoadModule makes a new module, creates its settings, session and save data from the module's
// declared types, calls its Load, and keeps it in the loader's list, so the static accessors
// printed next are read only after Load has run.
var module = Everest.LoadModule<WelsaNoModule>();
Console.WriteLine($"Loaded {module.GetType().Name}: settings {WelsaNoModule.Settings.GetType().Name}, session {WelsaNoModule.Session.GetType().Name}, save data {WelsaNoModule.SaveData.GetType().Name}");

// The wall's attributes stay text, as a map holds them.
var attributes = new Dictionary<string, object>();
// Each argument is split at its first '=' only, so "spawnFlag=a=b" gives the key spawnFlag the
// value "a=b", and a repeated key keeps its last value.
foreach (var arg in args) {
    var pair = arg.Split('=', 2);
    if (pair.Length != 2) {
        Console.Error.WriteLine("usage: dotnet run --project example -- [spawnFlag=F] [moveImmediately=true] [spawnMode=SpawnFromEntity] [direction=RightToLeft] [initialSpeed=40]");
        // An argument with no '=' ends the program with exit code 2 before the module's level is
        // built.
        return 2;
    }
    attributes[pair[0]] = pair[1];
}

// A 320 x 180 room away from the world's origin; record positions are within the room.
var room = new LevelData { Bounds = new Rectangle(1280, 720, 320, 180) };
// The loader hands this record to the entity's constructor together with the room's top-left
// corner (1280, 720) as the offset.
room.Entities.Add(new EntityData { Name = "WelsaNo/ElectricWallOfDeath", Position = new Vector2(160, 90), Values = attributes });
room.Entities.Add(new EntityData { Name = "WelsaNo/WallOfDeathSafeZone", Position = new Vector2(32, 120), Width = 40, Height = 40 });
// The indexer initializer adds to the record's existing Values map; the speed stays text and is
// converted when the entity reads it.
room.Entities.Add(new EntityData { Name = "WelsaNo/WallOfDeathSpeedUp", Position = new Vector2(248, 120), Width = 40, Height = 40, Values = { ["speed"] = "30" } });
// Each record becomes the entity whose [CustomEntity] names its id; an id that no loaded module
// declares throws ArgumentException.
var level = Everest.LoadLevel(room);
var wall = level.Tracker.GetEntity<ElectricWallOfDeath>();
// The player is added after the room's entities, so in each frame the wall and both zones update
// before the player.
var player = new Player(new Vector2(1296, 860)) { JustRespawned = true };
level.Add(player);
Console.WriteLine($"Room {room.Bounds}, camera left {level.Camera.Left} top {level.Camera.Top}, wall at {wall.Position}, player at {player.Position}");

// WalkTo takes room coordinates. For example, WalkTo(40, 130) puts the player at (1320, 850), so
// its 8 x 11 hitbox lies inside the safe zone's 1312..1352 x 840..880, while WalkTo(120, 140)
// gives (1400, 860), which overlaps neither zone.
void WalkTo(float x, float y) => player.Position = new Vector2(room.Bounds.Left + x, room.Bounds.Top + y);
// Each event runs just before its frame's level update, so the wall and the zones see the new
// position or flag in that same frame.
var events = new (float Time, string What, Action Do)[] {
    (1, "the player moves and is no longer just respawned", () => { WalkTo(120, 140); player.JustRespawned = false; }),
    (2, wall.spawnFlag == "" ? "no spawn flag to set" : $"flag {wall.spawnFlag} is set", () => {
        if (wall.spawnFlag != "")
            level.Session.SetFlag(wall.spawnFlag);
    }),
    (4, "the player walks into the safe zone", () => WalkTo(40, 130)),
    (6, "the player walks out of the safe zone", () => WalkTo(120, 140)),
    (8, "the player walks into the speed-up zone", () => WalkTo(256, 130)),
    (9, "the player walks out of the speed-up zone", () => WalkTo(120, 140)),
    (10, "the player walks into the speed-up zone again", () => WalkTo(256, 130)),
};

// time is shared with Print, which reads it when it formats a line.
float time = 0;
void Print(string what) {
    // The lightning is looked up on every print because it stays null until the wall spawns it.
    var lightning = level.Tracker.GetEntity<Lightning>();
    var at = lightning == null ? "not spawned yet" : $"at ({lightning.Position.X:0.0}, {lightning.Position.Y:0.0})";
    Console.WriteLine($"{time,6:0.00}s  {wall.state,-14} speed {wall.speed,5:0.#}  lightning {at,-22} {what}");
}

for (var frame = 1; frame <= 12 * 60; frame++) {
    // For example, frame 60 gives 60 x 1/60, about 1.00 s.
    time = frame * Engine.DeltaTime;
    var notes = new List<string>();
    foreach (var e in events)
        if (frame == (int) (e.Time * 60)) {
            e.Do();
            notes.Add(e.What);
        }
    // The state is taken before the update so that a change during this frame can be reported as a
    // transition.
    var before = wall.state;
    level.Update();
    if (wall.state != before)
        notes.Add($"state {before} -> {wall.state}");
    // A line is printed on every frame that has a note, and once a second otherwise.
    if (notes.Count > 0 || frame % 60 == 0)
        Print(string.Join("; ", notes));
}

// Unload removes the module from the loader's list before calling its Unload.
Everest.Unload(module);
Console.WriteLine("Unloaded the module");
return 0;
