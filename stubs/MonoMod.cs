// Stand-in for MonoMod (not served): Hook and ILHook hand the detouring and the IL rewriting on to Harmony.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using MonoMod.Cil;

namespace MonoMod.RuntimeDetour
{
    public class Hook
    {
        // Each hooked method's hook, with the orig delegate that is handed to it.
        static readonly Dictionary<MethodBase, (Delegate to, Delegate orig)> hooks = new();
        // Set while a hook runs, so that its call to orig runs the original method.
        [ThreadStatic] static bool inHook;
        public Hook(MethodBase from, Delegate to)
        {
            hooks[from] = (to, Delegate.CreateDelegate(to.Method.GetParameters()[0].ParameterType, (MethodInfo)from));
            new Harmony("MonoMod.Hook." + to.Method.Name).Patch(from, prefix: new HarmonyMethod(typeof(Hook), nameof(Prefix)));
        }
        static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            // While a hook runs, only the first call into the hooked method reaches the original,
            // whether or not that call comes through orig. In MonoMod, orig always reaches the
            // original and other calls reach the hook.
            if (inHook)
            {
                inHook = false;
                return true;
            }
            var (to, orig) = hooks[__originalMethod];
            var args = __originalMethod.IsStatic ? __args : __args.Prepend(__instance);
            inHook = true;
            try
            {
                to.DynamicInvoke(args.Prepend(orig).ToArray());
            }
            finally
            {
                inHook = false;
            }
            // The hook's return value is dropped and the original is skipped, so a method with a
            // result hands its caller the default value. MonoMod's Hook returns what the hook
            // returns.
            return false;
        }
    }

    public class ILHook
    {
        static readonly Dictionary<MethodBase, ILContext.Manipulator> manipulators = new();
        public ILHook(MethodBase from, ILContext.Manipulator manipulator)
        {
            manipulators[from] = manipulator;
            new Harmony("MonoMod.ILHook." + manipulator.Method.Name).Patch(from, transpiler: new HarmonyMethod(typeof(ILHook), nameof(Transpiler)));
        }
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            var il = new ILContext(original, instructions.ToList());
            manipulators[original](il);
            return il.Instrs;
        }
    }
}

namespace MonoMod.Cil
{
    public enum MoveType { Before, After }

    public class ILContext(MethodBase method, List<CodeInstruction> instrs)
    {
        public delegate void Manipulator(ILContext il);
        public MethodBase Method { get; } = method;
        internal List<CodeInstruction> Instrs { get; } = instrs;
    }

    public class ILCursor(ILContext context)
    {
        static readonly Dictionary<string, OpCode> opCodes =
            typeof(OpCodes).GetFields().Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Name);
        readonly List<CodeInstruction> instrs = context.Instrs;
        int index;
        public bool TryGotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates)
        {
            for (int i = index; i + predicates.Length <= instrs.Count; i++)
            {
                if (predicates.Select((match, k) => match(instrs[i + k])).All(matched => matched))
                {
                    index = moveType == MoveType.After ? i + predicates.Length : i;
                    return true;
                }
            }
            return false;
        }
        // Mono.Cecil's opcode becomes System.Reflection.Emit's of the same name.
        public void Emit(Mono.Cecil.Cil.OpCode opcode, object operand = null) =>
            instrs.Insert(index++, new CodeInstruction(opCodes[opcode.Name], operand));
        public void EmitDelegate<T>(T cb) where T : Delegate => instrs.Insert(index++, CodeInstruction.CallClosure(cb));
    }

    public static class ILPatternMatchingExt
    {
        static bool MatchLocal(CodeInstruction instr, string opcode, out int index)
        {
            index = instr.opcode.Name.Split('.')[0] == opcode ? instr.LocalIndex() : -1;
            return index >= 0;
        }
        public static bool MatchLdloc(this CodeInstruction instr, out int index) => MatchLocal(instr, "ldloc", out index);
        public static bool MatchStloc(this CodeInstruction instr, out int index) => MatchLocal(instr, "stloc", out index);
        public static bool MatchLdfld<T>(this CodeInstruction instr, string name) =>
            instr.opcode == OpCodes.Ldfld && instr.operand is FieldInfo field && field.DeclaringType == typeof(T) && field.Name == name;
        public static bool MatchCallOrCallvirt<T>(this CodeInstruction instr, string name) =>
            instr.MatchCallOrCallvirt(out var method) && method.DeclaringType == typeof(T) && method.Name == name;
        public static bool MatchCallOrCallvirt(this CodeInstruction instr, out MethodBase method)
        {
            method = instr.opcode == OpCodes.Call || instr.opcode == OpCodes.Callvirt ? instr.operand as MethodBase : null;
            return method != null;
        }
    }
}
