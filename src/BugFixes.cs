/*
 * Harmony patches that seed Unity's random generator and change how camp and house objects are
 * placed. The loot prefix seeds UnityEngine.Random from the game seed once, guarded by a flag kept
 * on Plugin. Each of the three transpilers puts a new label on the patched method's first
 * unconditional branch. It then inserts delegates that test a freshly placed object and branch to
 * that label when a test returns true. In the two GenerateCamp patches a true result also adds one
 * to the campRadius field, and positions come from FindPos with a radius taken from the prefab's
 * mesh.
 */
using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection.Emit;

namespace BugFixes
{
    class BugFixes
    {
        /// <summary>
        /// Runs before each GetLoot(ConsistentRandom) call but only acts while Plugin.randomSeedSet
        /// is false.
        /// </summary>
        [HarmonyPatch(typeof(LootDrop), nameof(LootDrop.GetLoot), new[] { typeof(ConsistentRandom) })]
        [HarmonyPrefix]
        static void GetLootPrefix()
        {
            if (!Plugin.randomSeedSet)
            {
                // The flag is raised before seeding, so later loot calls leave the random state
                // alone.
                Plugin.randomSeedSet = true;
                // Seeding here makes later UnityEngine.Random draws repeat for the same game seed.
                Random.InitState(GameManager.GetSeed());
                Plugin.Log.LogInfo("Random Seed is set!");
            }
        }
    }

    [HarmonyPatch(typeof(GenerateCamp), "SpawnObjects", typeof(GameObject), typeof(int), typeof(ConsistentRandom))]
    class GenerateCamp_SpawnObjects_Patch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            // With a single pattern, useEnd leaves the cursor on the first br, so InstructionAt(0)
            // is that br; writing it back with the label makes a jump to the label re-run that
            // branch.
            var matcher = new CodeMatcher(instructions)
                .MatchForward(useEnd: true, new CodeMatch(OpCodes.Br));
            Label label = generator.DefineLabel();
            matcher.SetInstructionAndAdvance(matcher.InstructionAt(0).WithLabels(label));

            // Before the matched call, ldarg.1 pushes the prefab, and the first delegate turns it
            // into a radius. The instance and random value already on the stack plus that radius
            // then feed the delegate that replaces the call.
            matcher = matcher.MatchForward(useEnd: true, new CodeMatch(OpCodes.Ldarg_3), new CodeMatch(OpCodes.Call))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_1))
                .InsertAndAdvance(Transpilers.EmitDelegate<System.Func<GameObject, float>>((gameObject) =>
                {
                    // Uses the wider horizontal half-size of the mesh; extents (3, 1, 5) give a
                    // radius of 5.
                    return System.Math.Max(gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.extents.x, gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.extents.z);
                }))
                .SetInstructionAndAdvance(Transpilers.EmitDelegate<System.Func<GenerateCamp, ConsistentRandom, float, RaycastHit>>((instance, rand, sphereRadius) =>
                {
                    // FindPos receives the radius computed just before.
                    return instance.FindPos(rand, sphereRadius);
                }))
                .MatchForward(useEnd: true, new CodeMatch(OpCodes.Brtrue))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_0))
                .InsertAndAdvance(Transpilers.EmitDelegate<System.Func<bool, GenerateCamp, bool>>((result, instance) =>
                {
                    // The original condition passes through unchanged. When it is true, campRadius
                    // grows by one and the rewritten brtrue goes to the label instead of its old
                    // target.
                    if (result)
                    {
                        // The field is looked up by name through reflection on every call.
                        AccessTools.Field(typeof(GenerateCamp), "campRadius").SetValue(instance, (float)AccessTools.Field(typeof(GenerateCamp), "campRadius").GetValue(instance) + 1);
                    }
                    return result;
                }))
                .SetOperandAndAdvance(label)
                .MatchForward(useEnd: true, new CodeMatch(OpCodes.Ldc_R4), new CodeMatch(OpCodes.Ldc_I4_0), new CodeMatch(OpCodes.Callvirt))
                .MatchForward(useEnd: true, new CodeMatch(OpCodes.Ldloc_3))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_0))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldloc_3))
                .InsertAndAdvance(Transpilers.EmitDelegate<System.Func<GenerateCamp, GameObject, bool>>((instance, gameObject) =>
                {
                    // Receives the instance and local 3, the spawned object. It is inserted before
                    // the first ldloc.3 after an ldc.r4, ldc.i4.0, callvirt run, and the brtrue
                    // after it jumps to the label when true is returned.
                    bool result = false;
                    // Matching by containment lets the test catch instances whose names carry
                    // extra text around the hut's name.
                    if (gameObject.name.Contains(instance.hut.name))
                    {
                        var hutTransform = gameObject.transform;
                        // The box starts 7 units above the hut's origin along its own up axis and
                        // travels down it, sized and turned like the hut mesh.
                        Vector3 position = hutTransform.position + (hutTransform.up * 7);
                        Vector3 halfExtents = gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.extents;
                        Quaternion orientation = hutTransform.rotation;
                        RaycastHit hit;
                        if (Physics.BoxCast(position, halfExtents, -hutTransform.up, out hit, orientation, 20, instance.whatIsGround))
                        {
                            // Ground met within 2 units of the start counts as blocking; a hit at
                            // 1.5 removes the hut, a hit at 6 keeps it.
                            if (hit.distance < 2)
                            {
                                // The hut is destroyed and the radius widened, and the caller
                                // jumps to the label instead of using the object further.
                                Object.Destroy(gameObject);
                                AccessTools.Field(typeof(GenerateCamp), "campRadius").SetValue(instance, (float)AccessTools.Field(typeof(GenerateCamp), "campRadius").GetValue(instance) + 1);
                                result = true;
                            }
                        }
                    }
                    return result;
                }))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Brtrue, label));

            return matcher.InstructionEnumeration();
        }
    }

    /// <summary>
    /// Same rewrite for the StructureSpawner overload, with the radius taken from local 2 and the
    /// placed object read from local 4.
    /// </summary>
    [HarmonyPatch(typeof(GenerateCamp), "SpawnObjects", typeof(StructureSpawner), typeof(int), typeof(ConsistentRandom))]
    class GenerateCamp_SpawnObjects2_Patch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            var matcher = new CodeMatcher(instructions)
                .MatchForward(useEnd: true, new CodeMatch(OpCodes.Br));
            Label label = generator.DefineLabel();
            matcher.SetInstructionAndAdvance(matcher.InstructionAt(0).WithLabels(label));

            // The three-instruction pattern ends on the call that is replaced, mirroring the first
            // patch.
            matcher = matcher.MatchForward(useEnd: true, new CodeMatch(OpCodes.Ldarg_0), new CodeMatch(OpCodes.Ldarg_3), new CodeMatch(OpCodes.Call))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldloc_2))
                .InsertAndAdvance(Transpilers.EmitDelegate<System.Func<GameObject, float>>((gameObject) =>
                {
                    // Same radius rule as the GameObject overload: the larger of the x and z
                    // half-extents.
                    return System.Math.Max(gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.extents.x, gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.extents.z);
                }))
                .SetInstructionAndAdvance(Transpilers.EmitDelegate<System.Func<GenerateCamp, ConsistentRandom, float, RaycastHit>>((instance, rand, sphereRadius) =>
                {
                    return instance.FindPos(rand, sphereRadius);
                }))
                .MatchForward(useEnd: true, new CodeMatch(OpCodes.Brtrue))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_0))
                .InsertAndAdvance(Transpilers.EmitDelegate<System.Func<bool, GenerateCamp, bool>>((result, instance) =>
                {
                    // As in the first patch, a true condition widens campRadius and now branches
                    // to the label.
                    if (result)
                    {
                        AccessTools.Field(typeof(GenerateCamp), "campRadius").SetValue(instance, (float)AccessTools.Field(typeof(GenerateCamp), "campRadius").GetValue(instance) + 1);
                    }
                    return result;
                }))
                .SetOperandAndAdvance(label)
                .MatchForward(useEnd: true, new CodeMatch(OpCodes.Ldloc_S))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_0))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldloc_S, 4))
                .InsertAndAdvance(Transpilers.EmitDelegate<System.Func<GenerateCamp, GameObject, bool>>((instance, gameObject) =>
                {
                    // The inserted brtrue jumps to the label when this returns true.
                    bool result = false;
                    // Only objects whose name contains "House" are tested; any other object
                    // returns false and continues unchanged.
                    if (gameObject.name.Contains("House"))
                    {
                        var houseTransform = gameObject.transform;
                        // The box starts 8.7 units ahead of the house along its forward axis,
                        // faces that way and is cast back toward the house.
                        Vector3 position = houseTransform.position + (houseTransform.forward * 8.7f);
                        Quaternion orientation = Quaternion.LookRotation(houseTransform.forward);
                        Vector3 halfExtents = gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.extents;
                        RaycastHit hit;
                        if (Physics.BoxCast(position, halfExtents, -houseTransform.forward, out hit, orientation, 20, instance.whatIsGround))
                        {
                            // A hit under 2 units destroys the house and widens campRadius, the
                            // same rule as for huts.
                            if (hit.distance < 2)
                            {
                                Object.Destroy(gameObject);
                                AccessTools.Field(typeof(GenerateCamp), "campRadius").SetValue(instance, (float)AccessTools.Field(typeof(GenerateCamp), "campRadius").GetValue(instance) + 1);
                                result = true;
                            }
                        }
                    }
                    return result;
                }))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Brtrue, label));

            return matcher.InstructionEnumeration();
        }
    }

    /// <summary>
    /// Applies the house test to standalone structures. There is no camp radius here, so a rejected
    /// house is only destroyed.
    /// </summary>
    [HarmonyPatch(typeof(StructureSpawner), "Start")]
    class StructureSpawner_Start_Patch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            var matcher = new CodeMatcher(instructions)
                .MatchForward(useEnd: true, new CodeMatch(OpCodes.Br));
            Label label = generator.DefineLabel();
            matcher.SetInstructionAndAdvance(matcher.InstructionAt(0).WithLabels(label));

            // The callvirt, callvirt, call run only moves the cursor; the delegate goes before the
            // next ldloc.s, with local 6 as the object and local 4 as the placement hit.
            matcher = matcher.MatchForward(useEnd: true, new CodeMatch(OpCodes.Callvirt), new CodeMatch(OpCodes.Callvirt), new CodeMatch(OpCodes.Call))
                .MatchForward(useEnd: true, new CodeMatch(OpCodes.Ldloc_S))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_0))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldloc_S, 6))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Ldloc_S, 4))
                .InsertAndAdvance(Transpilers.EmitDelegate<System.Func<StructureSpawner, GameObject, RaycastHit, bool>>((instance, gameObject, initialHit) =>
                {
                    bool result = false;
                    if (gameObject.name.Contains("House"))
                    {
                        var houseTransform = gameObject.transform;
                        // The house is turned to face along the surface normal of the placement
                        // hit before testing, and it keeps that rotation if it passes.
                        houseTransform.rotation = Quaternion.LookRotation(initialHit.normal);
                        Vector3 position = gameObject.transform.position + (houseTransform.forward * 8.7f);
                        Vector3 halfExtents = gameObject.GetComponent<MeshFilter>().sharedMesh.bounds.extents;
                        Quaternion orientation = Quaternion.LookRotation(houseTransform.forward);
                        RaycastHit hit;
                        // Casts against whatIsTerrain rather than the camp's ground mask, with the
                        // same 8.7-unit offset and 20-unit reach as the camp version.
                        if (Physics.BoxCast(position, halfExtents, -houseTransform.forward, out hit, orientation, 20, instance.whatIsTerrain))
                        {
                            if (hit.distance < 2)
                            {
                                // The house is destroyed when terrain is found within 2 units, and
                                // returning true sends control to the label.
                                Object.Destroy(gameObject);
                                result = true;
                            }
                        }
                    }

                    return result;
                }))
                .InsertAndAdvance(new CodeInstruction(OpCodes.Brtrue, label));

            return matcher.InstructionEnumeration();
        }
    }
}
