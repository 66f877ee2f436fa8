/*
 * Plays the host's part on the stand-ins in stubs/: loads the plug-in as BepInEx does, starts the
 * game, gives the primary player the item from the item database, runs frames and prints what the
 * companion did, then loads new floors before and after the item is dropped.
 */
using System;
using Dungeonator;
using SpiritBlade;
using UnityEngine;

new GameObject("BepInEx").AddComponent<SpiritBladeModule>();
new GameObject("GameManager").AddComponent<GameManager>();
EngineLoop.Step();

PlayerController player = new GameObject("Player").AddComponent<PlayerController>();
player.CurrentRoom = new RoomHandler();
GameManager.Instance.PrimaryPlayer = player;
AIActor[] enemies =
{
    AddEnemy(player.CurrentRoom, "Gunman", new Vector2(4.3f, 2f), false),
    AddEnemy(player.CurrentRoom, "Harmless blob", new Vector2(-2f, 0.5f), true),
    AddEnemy(player.CurrentRoom, "Distant gunman", new Vector2(-9f, 3f), false)
};

PickupObject prefab = PickupObjectDatabase.Items["wfls:tails"];
SpiritBladeItem item = UnityEngine.Object.Instantiate(prefab.gameObject, player.transform.position, Quaternion.identity).GetComponent<SpiritBladeItem>();
item.Pickup(player);
EngineLoop.Step(300);

SpiritBladeController companion = UnityEngine.Object.FindObjectOfType<SpiritBladeController>();
Console.WriteLine($"After 5 seconds the companion stands at {companion.transform.position}");
foreach (AIActor enemy in enemies)
{
    Console.WriteLine($"{enemy.gameObject.name}: health {enemy.healthHaver.Health}");
}
Console.WriteLine($"Clip played last: {companion.GetComponent<tk2dSpriteAnimator>().CurrentClip?.name}");

player.RaiseNewFloorLoaded();
EngineLoop.Step(2);
Console.WriteLine($"After a new floor the item has a companion: {item.HasActiveCompanion}");

item.Drop(player);
player.RaiseNewFloorLoaded();
EngineLoop.Step(2);
Console.WriteLine($"Dropped, after another floor the item has a companion: {item.HasActiveCompanion}");

static AIActor AddEnemy(RoomHandler room, string name, Vector2 position, bool harmless)
{
    GameObject obj = new GameObject(name);
    obj.transform.position = position;
    AIActor enemy = obj.AddComponent<AIActor>();
    enemy.IsHarmlessEnemy = harmless;
    obj.AddComponent<SpeculativeRigidbody>();
    obj.AddComponent<HealthHaver>().Health = 15f;
    room.Enemies.Add(enemy);
    return enemy;
}
