/*
 * Registers the plug-in with BepInEx. Awake keeps the loader's logger in a static field and
 * applies the four patch classes through Harmony, and randomSeedSet is a static flag that a loot
 * roll sets.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace BugFixes
{
    [BepInPlugin("bugfixes", "BugFixes", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public static bool randomSeedSet;
        public static ManualLogSource Log;

        void Awake()
        {
            Log = Logger;
            var harmony = new Harmony("bugfixes");
            harmony.PatchAll(typeof(BugFixes));
            harmony.PatchAll(typeof(GenerateCamp_SpawnObjects_Patch));
            harmony.PatchAll(typeof(GenerateCamp_SpawnObjects2_Patch));
            harmony.PatchAll(typeof(StructureSpawner_Start_Patch));
        }
    }
}
