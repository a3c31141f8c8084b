// The host's scene: a ground box on the terrain layer with a raised box across it, a chest, a camp and a house spawner.
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

public static class World
{
    const int TerrainMask = 1 << 8;

    static World()
    {
        Box("Ground", new Vector3(0, -1, 0), new Vector3(100, 2, 100));
        Box("Rise", new Vector3(0, 2, 0), new Vector3(100, 4, 10));
    }

    static void Box(string name, Vector3 position, Vector3 size)
    {
        var box = new GameObject(name) { layer = 8 };
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
    }

    static GameObject Prefab(string name, Vector3 size)
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(default, size) };
        return prefab;
    }

    public static LootDrop Chest()
    {
        var chest = new GameObject("Chest").AddComponent<LootDrop>();
        chest.items = new[] { "Gold", "Arrow", "Potion", "Gem" };
        chest.dropChances = new[] { 0.9f, 0.6f, 0.4f, 0.2f };
        chest.maxAmount = 10;
        return chest;
    }

    public static StructureSpawner Spawner(int amount)
    {
        var spawner = new GameObject("Spawner").AddComponent<StructureSpawner>();
        spawner.structurePrefabs = new[] { Prefab("House", new Vector3(6, 12, 6)), Prefab("LongHouse", new Vector3(8, 12, 6)) };
        spawner.whatIsTerrain = TerrainMask;
        spawner.amount = amount;
        spawner.worldSize = 100;
        return spawner;
    }

    public static GenerateCamp Camp()
    {
        var camp = new GameObject("Camp").AddComponent<GenerateCamp>();
        camp.hut = Prefab("Hut", new Vector3(4, 10, 4));
        camp.houseSpawner = Spawner(0);
        camp.whatIsGround = TerrainMask;
        return camp;
    }

    public static float CampRadius(GenerateCamp camp) => Traverse.Create(camp).Field<float>("campRadius").Value;

    // The game's own calls; the overload follows the type of the first argument.
    public static List<GameObject> SpawnObjects(GenerateCamp camp, Object spawn, int amount, ConsistentRandom rand)
        => Traverse.Create(camp).Method("SpawnObjects", spawn, amount, rand).GetValue<List<GameObject>>();

    // Unity calls Start once the scene's fields are set.
    public static void Start(StructureSpawner spawner) => Traverse.Create(spawner).Method("Start").GetValue();

    // How far the plug-in's check cast, from offset along the axis back toward the object, goes before it meets the terrain.
    public static float Clearance(GameObject gameObject, Vector3 axis, float offset)
        => Physics.BoxCast(gameObject.transform.position + axis * offset, gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.extents, -axis, out RaycastHit hit, gameObject.transform.rotation, 20, TerrainMask) ? hit.distance : 20;
}
