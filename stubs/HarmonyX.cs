// Stand-in for the HarmonyX members that the served Lib.Harmony lacks, handing on to Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Transpilers)
        {
            public static CodeInstruction EmitDelegate<T>(T action) where T : Delegate => CodeInstruction.CallClosure(action);
        }

        extension(CodeMatcher matcher)
        {
            public CodeMatcher MatchForward(bool useEnd, params CodeMatch[] matches) => useEnd ? matcher.MatchEndForward(matches) : matcher.MatchStartForward(matches);
        }

        extension(Harmony harmony)
        {
            // Unlike HarmonyX's PatchAll, this one also puts its own transpiler, at first
            // priority, on the class's target method. That transpiler widens each short branch to
            // its long form, so the target's patch info lists one extra transpiler.
            public void PatchAll(Type type)
            {
                var target = HarmonyMethodExtensions.GetMergedFromType(type);
                if (target.declaringType != null)
                {
                    harmony.Patch(AccessTools.Method(target.declaringType, target.methodName, target.argumentTypes), transpiler: new HarmonyMethod(typeof(HarmonyXExtensions), nameof(LongBranches)) { priority = Priority.First });
                }
                harmony.CreateClassProcessor(type).Patch();
            }
        }

        static IEnumerable<CodeInstruction> LongBranches(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var instruction in instructions)
            {
                if (instruction.opcode.OperandType == OperandType.ShortInlineBrTarget)
                {
                    instruction.opcode = (OpCode)typeof(OpCodes).GetField(instruction.opcode.Name[..^2].Replace('.', '_'), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).GetValue(null);
                }
                yield return instruction;
            }
        }
    }
}
