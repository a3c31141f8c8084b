// Stand-in for the game (a host program, not served): the classes that src/ patches, in the IL shapes that its transpilers match.
using System.Collections.Generic;
using UnityEngine;

public class ConsistentRandom(int seed) : System.Random(seed)
{
}

public static class GameManager
{
    public static int seed;

    public static int GetSeed() => seed;
}

public class LootDrop : MonoBehaviour
{
    public string[] items;
    public float[] dropChances;
    public int maxAmount;

    public List<string> GetLoot(ConsistentRandom rand)
    {
        var loot = new List<string>();
        for (int i = 0; i < items.Length; i++)
        {
            if (rand.NextDouble() < dropChances[i])
            {
                loot.Add(items[i] + " x" + Random.Range(1, maxAmount + 1));
            }
        }
        return loot;
    }
}

public class StructureSpawner : MonoBehaviour
{
    public GameObject[] structurePrefabs;
    public LayerMask whatIsTerrain;
    public int amount;
    public float worldSize;
    public List<GameObject> structures = new();

    public GameObject FindObjectToSpawn(ConsistentRandom rand) => structurePrefabs[rand.Next(structurePrefabs.Length)];

    private void Start()
    {
        ConsistentRandom rand = new ConsistentRandom(GameManager.GetSeed());
        for (int i = 0; i < amount; i++)
        {
            float x = ((float)rand.NextDouble() - 0.5f) * worldSize;
            float z = ((float)rand.NextDouble() - 0.5f) * worldSize;
            RaycastHit hit;
            if (!Physics.Raycast(new Vector3(x, 200, z), Vector3.down, out hit, 400, whatIsTerrain))
            {
                continue;
            }
            GameObject prefab = FindObjectToSpawn(rand);
            GameObject structure = Instantiate(prefab, hit.point, prefab.transform.rotation);
            structure.transform.parent = transform;
            structures.Add(structure);
        }
    }
}

public class GenerateCamp : MonoBehaviour
{
    public GameObject hut;
    public StructureSpawner houseSpawner;
    public LayerMask whatIsGround;
    private float campRadius = 80;

    private RaycastHit FindPos(ConsistentRandom rand)
    {
        double angle = rand.NextDouble() * 2 * System.Math.PI;
        double distance = rand.NextDouble() * campRadius;
        Vector3 origin = transform.position + new Vector3((float)(System.Math.Cos(angle) * distance), 200, (float)(System.Math.Sin(angle) * distance));
        Physics.SphereCast(origin, 1, Vector3.down, out RaycastHit hit, 400, whatIsGround);
        return hit;
    }

    private List<GameObject> SpawnObjects(GameObject obj, int amount, ConsistentRandom rand)
    {
        List<GameObject> spawned = new List<GameObject>();
        for (int i = 0; i < amount; i++)
        {
            RaycastHit pos = FindPos(rand);
            if (pos.collider == null)
            {
                continue;
            }
            GameObject spawnedObject = Instantiate(obj, pos.point, Quaternion.LookRotation(pos.normal));
            spawnedObject.transform.Rotate(spawnedObject.transform.right, 90f, Space.World);
            spawnedObject.transform.parent = transform;
            spawned.Add(spawnedObject);
        }
        return spawned;
    }

    private List<GameObject> SpawnObjects(StructureSpawner houses, int amount, ConsistentRandom rand)
    {
        List<GameObject> spawned = new List<GameObject>();
        for (int i = 0; i < amount; i++)
        {
            GameObject prefab = houses.FindObjectToSpawn(rand);
            RaycastHit pos = FindPos(rand);
            if (pos.collider == null)
            {
                continue;
            }
            GameObject house = Instantiate(prefab, pos.point, Quaternion.LookRotation(pos.normal));
            house.transform.parent = transform;
            spawned.Add(house);
        }
        return spawned;
    }
}
