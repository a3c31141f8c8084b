// The host's part: loads the plug-in as BepInEx does, then drives the game stand-in on World's terrain.
using System;
using BugFixes;
using UnityEngine;

// int.Parse throws when the first argument is missing or is not a whole number. The seed is set
// before the plug-in loads and before any ConsistentRandom is made from it.
GameManager.seed = int.Parse(args[0]);
// AddComponent runs Plugin.Awake at once, so the game's methods are patched before any call below.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

var rand = new ConsistentRandom(GameManager.GetSeed());
var chest = World.Chest();
for (int i = 0; i < 3; i++)
{
    Console.WriteLine("Loot: " + string.Join(", ", chest.GetLoot(rand)));
}

void Print(string kind, GameObject spawned, Vector3 axis, float offset)
    => Console.WriteLine($"{kind} at {spawned.transform.position}, check cast clear for {World.Clearance(spawned, axis, offset):F1}");

var camp = World.Camp();
// For an upright hut on flat ground, the cast starts 7 up and the hut's half height is 5, so it
// clears 2.
World.SpawnObjects(camp, camp.hut, 10, rand).ForEach(hut => Print("Hut", hut, hut.transform.up, 7));
Console.WriteLine($"campRadius: 80 -> {World.CampRadius(camp)}");
World.SpawnObjects(camp, camp.houseSpawner, 5, rand).ForEach(house => Print("Camp house", house, house.transform.forward, 8.7f));

var spawner = World.Spawner(8);
World.Start(spawner);
spawner.structures.ForEach(house => Print("World house", house, house.transform.forward, 8.7f));
