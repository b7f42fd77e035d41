// Stand-in for Mirror's weaver (post-compile, with Mono.Cecil as Mirror's own): an RPC reaches only the clients that
// Mirror sends it to. At the start of each [TargetRpc] it puts a return unless its target (the NetworkConnection first
// parameter, else the object's owner) is the local client's connection; at the start of each [ClientRpc] a return
// unless the local client observes the object. A [Command] whose last parameter is `NetworkConnectionToClient sender`
// gets, when it is called with none (as the local client calls it), the local client's connection on the server, as
// Mirror's weaver fills the sender. Nothing else is woven; a woven assembly is left as it is.
// Usage: Weaver <assembly.dll>
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

static class Weaver
{
    const string TargetCheck = "TargetRpcReachesLocalClient";
    const string ObserversCheck = "ClientRpcReachesLocalClient";
    const string LocalConnection = "get_localConnection";

    static int Main(string[] args)
    {
        string path = args[0];
        bool symbols = File.Exists(Path.ChangeExtension(path, ".pdb"));
        using (AssemblyDefinition assembly = AssemblyDefinition.ReadAssembly(path,
            new ReaderParameters { ReadWrite = true, ReadSymbols = symbols }))
        {
            ModuleDefinition module = assembly.MainModule;
            AssemblyNameReference mirror = module.AssemblyReferences.First(a => a.Name == "Engine");
            TypeReference behaviour = new TypeReference("Mirror", "NetworkBehaviour", module, mirror);
            MethodReference targetCheck = new MethodReference(TargetCheck, module.TypeSystem.Boolean, behaviour) { HasThis = true };
            targetCheck.Parameters.Add(new ParameterDefinition(new TypeReference("Mirror", "NetworkConnection", module, mirror)));
            MethodReference observersCheck = new MethodReference(ObserversCheck, module.TypeSystem.Boolean, behaviour) { HasThis = true };
            MethodReference localConnection = new MethodReference(LocalConnection,
                new TypeReference("Mirror", "NetworkConnectionToClient", module, mirror), new TypeReference("Mirror", "NetworkServer", module, mirror));

            int woven = 0;
            foreach (MethodDefinition method in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody && Has(m, "Mirror.CommandAttribute")).ToList())
            {
                ParameterDefinition sender = method.Parameters.LastOrDefault();
                if (sender == null || sender.ParameterType.FullName != "Mirror.NetworkConnectionToClient" || IsWoven(method)) continue;

                method.Body.SimplifyMacros();
                ILProcessor il = method.Body.GetILProcessor();
                Instruction first = method.Body.Instructions[0];
                il.InsertBefore(first, il.Create(OpCodes.Ldarg, sender));
                il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
                il.InsertBefore(first, il.Create(OpCodes.Call, localConnection));
                il.InsertBefore(first, il.Create(OpCodes.Starg, sender));
                method.Body.OptimizeMacros();
                woven++;
            }
            foreach (MethodDefinition method in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody).ToList())
            {
                bool target = Has(method, "Mirror.TargetRpcAttribute");
                if (!target && !Has(method, "Mirror.ClientRpcAttribute") || IsWoven(method)) continue;
                bool toConnection = method.Parameters.Count > 0
                    && method.Parameters[0].ParameterType.FullName.StartsWith("Mirror.NetworkConnection", StringComparison.Ordinal);

                // Mirror's own weaver moves an RPC's body into a generated method and makes the
                // original send a network message. This stub leaves the body in place and only
                // puts the reach check ahead of it, so the body runs in the caller's process.
                method.Body.SimplifyMacros();
                ILProcessor il = method.Body.GetILProcessor();
                Instruction first = method.Body.Instructions[0];
                il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
                if (target) il.InsertBefore(first, il.Create(toConnection ? OpCodes.Ldarg_1 : OpCodes.Ldnull));
                il.InsertBefore(first, il.Create(OpCodes.Call, target ? targetCheck : observersCheck));
                il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
                il.InsertBefore(first, il.Create(OpCodes.Ret));
                method.Body.OptimizeMacros();
                woven++;
            }
            if (woven > 0) assembly.Write(new WriterParameters { WriteSymbols = symbols });
            Console.WriteLine("Weaver: " + woven + " RPC and command methods woven in " + Path.GetFileName(path));
        }
        return 0;
    }

    static bool Has(MethodDefinition method, string attribute)
    {
        return method.CustomAttributes.Any(a => a.AttributeType.FullName == attribute);
    }

    static bool IsWoven(MethodDefinition method)
    {
        return method.Body.Instructions.Take(3).Any(i => i.OpCode == OpCodes.Call
            && i.Operand is MethodReference m && (m.Name == TargetCheck || m.Name == ObserversCheck || m.Name == LocalConnection));
    }
}
