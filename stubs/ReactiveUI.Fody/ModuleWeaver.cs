// Stands in for ReactiveUI.Fody's weaver: rewrites the setter of each [Reactive] auto-property to
// `this.RaiseAndSetIfChanged(ref <backing field>, value, "<Name>")` (ReactiveUI's IReactiveObjectExtensions).
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace ReactiveUI.Fody;

public class ModuleWeaver : BaseModuleWeaver
{
    // The weaver is named like ReactiveUI itself; Fody must not drop that reference.
    public override bool ShouldCleanReference => false;

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "netstandard";
        yield return "mscorlib";
    }

    public override void Execute()
    {
        MethodReference? raise = null;
        foreach (var type in ModuleDefinition.GetTypes())
        foreach (var property in type.Properties)
        {
            if (!property.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute"))
                continue;
            var field = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
            if (field == null || property.SetMethod == null)
            {
                WriteError($"[Reactive] {type.FullName}.{property.Name} is not an auto-property with a setter.");
                continue;
            }

            // Generic declaring types: refer to the field and TObj through the type's own generic instance.
            TypeReference self = type;
            FieldReference fieldRef = field;
            if (type.HasGenericParameters)
            {
                var instance = new GenericInstanceType(type);
                foreach (var parameter in type.GenericParameters)
                    instance.GenericArguments.Add(parameter);
                self = instance;
                fieldRef = new FieldReference(field.Name, field.FieldType, instance);
            }

            var call = new GenericInstanceMethod(raise ??= RaiseAndSetIfChanged());
            call.GenericArguments.Add(self);
            call.GenericArguments.Add(property.PropertyType);

            var body = property.SetMethod.Body;
            body.Instructions.Clear();
            body.Variables.Clear();
            body.ExceptionHandlers.Clear();
            var il = body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, fieldRef);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, call);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
        }
    }

    // TRet IReactiveObjectExtensions.RaiseAndSetIfChanged<TObj, TRet>(TObj, ref TRet, TRet, string), built by hand on the
    // module's own ReactiveUI reference and core types: importing the definition would add a second System.Runtime.
    MethodReference RaiseAndSetIfChanged()
    {
        var reactiveUi = ModuleDefinition.AssemblyReferences.FirstOrDefault(a => a.Name == "ReactiveUI")
            ?? throw new WeavingException("The module does not reference ReactiveUI.");
        var extensions = new TypeReference("ReactiveUI", "IReactiveObjectExtensions", ModuleDefinition, reactiveUi);
        var method = new MethodReference("RaiseAndSetIfChanged", ModuleDefinition.TypeSystem.Void, extensions);
        var tObj = new GenericParameter("TObj", method);
        var tRet = new GenericParameter("TRet", method);
        method.GenericParameters.Add(tObj);
        method.GenericParameters.Add(tRet);
        method.ReturnType = tRet;
        method.Parameters.Add(new ParameterDefinition(tObj));
        method.Parameters.Add(new ParameterDefinition(new ByReferenceType(tRet)));
        method.Parameters.Add(new ParameterDefinition(tRet));
        method.Parameters.Add(new ParameterDefinition(ModuleDefinition.TypeSystem.String));
        return method;
    }
}
