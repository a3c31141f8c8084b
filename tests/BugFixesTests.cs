/*
 * Loads the plug-in once with game seed 42, then checks that the four game methods carry its
 * patches and that a loot roll reseeds Unity's Random only on the first call. It also checks that
 * camp huts, camp houses and world houses come back in the full requested number, each with a
 * World.Clearance of at least 2.
 */
using BugFixes;
using HarmonyLib;
using UnityEngine;
using Xunit;

// One class, so one collection: the tests share the loaded plug-in and the stand-ins' static state.
public class BugFixesTests
{
    /// <summary>
    /// Runs once before any test, so the patches are applied a single time for all of them.
    /// </summary>
    static BugFixesTests()
    {
        GameManager.seed = 42;
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    [Fact]
    public void LoadingPatchesTheFourMethods()
    {
        Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(LootDrop), "GetLoot")).Prefixes, p => p.PatchMethod.Name == "GetLootPrefix");
        AssertTranspiled(AccessTools.Method(typeof(GenerateCamp), "SpawnObjects", new[] { typeof(GameObject), typeof(int), typeof(ConsistentRandom) }), "GenerateCamp_SpawnObjects_Patch");
        AssertTranspiled(AccessTools.Method(typeof(GenerateCamp), "SpawnObjects", new[] { typeof(StructureSpawner), typeof(int), typeof(ConsistentRandom) }), "GenerateCamp_SpawnObjects2_Patch");
        AssertTranspiled(AccessTools.Method(typeof(StructureSpawner), "Start"), "StructureSpawner_Start_Patch");
    }

    static void AssertTranspiled(System.Reflection.MethodBase method, string patchClass)
        => Assert.Contains(Harmony.GetPatchInfo(method).Transpilers, p => p.PatchMethod.DeclaringType.Name == patchClass);

    [Fact]
    public void FirstLootRollSeedsUnityRandomAndLaterRollsDoNotReseed()
    {
        var chest = World.Chest();
        Plugin.randomSeedSet = false;
        var first = chest.GetLoot(new ConsistentRandom(42));
        Assert.True(Plugin.randomSeedSet);

        // Each call uses a fresh generator seeded with 42, so the same items are picked every time
        // and any difference comes from the Unity Random amounts. With the flag cleared, this
        // second call must reproduce the first; the third call finds the flag set and must differ.
        Plugin.randomSeedSet = false;
        Assert.Equal(first, chest.GetLoot(new ConsistentRandom(42)));
        Assert.NotEqual(first, chest.GetLoot(new ConsistentRandom(42)));
    }

    [Fact]
    public void MissedHutPositionsAreRetriedAndNoHutIsBuried()
    {
        var camp = World.Camp();
        var huts = World.SpawnObjects(camp, camp.hut, 10, new ConsistentRandom(42));
        // The game's loop skips a missed cast, so getting all 10 shows that no miss dropped a hut.
        Assert.Equal(10, huts.Count);
        Assert.True(World.CampRadius(camp) > 80);
        // The cast starts 7 along the hut's up axis, and an upright hut on flat ground has a half
        // height of 5 along it, which leaves exactly 2.
        Assert.All(huts, hut => Assert.True(World.Clearance(hut, hut.transform.up, 7) >= 2));
        // A hut beside the rise is kept: a box off the hut's own axes would reach the rise.
        Assert.Contains(huts, hut => System.Math.Abs(hut.transform.position.z) is > 7 and < 10);
    }

    [Fact]
    public void MissedCampHousePositionsAreRetriedAndNoHouseIsBuried()
    {
        var camp = World.Camp();
        var houses = World.SpawnObjects(camp, camp.houseSpawner, 5, new ConsistentRandom(40));
        Assert.Equal(5, houses.Count);
        Assert.True(World.CampRadius(camp) > 80);
        Assert.All(houses, house => Assert.True(World.Clearance(house, house.transform.forward, 8.7f) >= 2));
    }

    [Fact]
    public void NoWorldHouseFacesIntoTheRise()
    {
        var spawner = World.Spawner(8);
        World.Start(spawner);
        Assert.Equal(8, spawner.structures.Count);
        // A clearance under 2 means terrain, such as the rise spanning z from -5 to 5 up to height
        // 4, lies within 2 of the house's box along its forward axis.
        Assert.All(spawner.structures, house => Assert.True(World.Clearance(house, house.transform.forward, 8.7f) >= 2));
    }
}
