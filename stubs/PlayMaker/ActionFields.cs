// Part of the PlayMaker stand-in: what the engine's serializer and PlayMaker's loader do to an action's
// serialized fields. Variable fields are never null (as after deserialization), a field naming an FSM
// variable is bound to that variable, and copies for a template instance get their own variable objects.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    internal static class ActionFields
    {
        // An action field left empty first takes the value the action's Reset gives it (as when the action
        // is added in the editor), then is prepared like every other field.
        internal static void PrepareAction(FsmStateAction action, FsmVariables variables)
        {
            FsmStateAction defaults = null;
            foreach (FieldInfo field in SerializedFields(action.GetType()))
            {
                if (!IsVariableField(field.FieldType) || field.GetValue(action) != null)
                {
                    continue;
                }
                if (defaults == null)
                {
                    defaults = (FsmStateAction)Activator.CreateInstance(action.GetType(), true);
                    defaults.Reset();
                }
                field.SetValue(action, field.GetValue(defaults));
            }
            Prepare(action, variables);
        }

        internal static void Prepare(object target, FsmVariables variables)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                Type type = field.FieldType;
                if (typeof(NamedVariable).IsAssignableFrom(type))
                {
                    NamedVariable variable = (NamedVariable)field.GetValue(target);
                    if (variable == null)
                    {
                        if (type.IsAbstract)
                        {
                            continue;
                        }
                        variable = (NamedVariable)Activator.CreateInstance(type, true);
                        SetEnumType(field, variable);
                    }
                    field.SetValue(target, PrepareVariable(variable, variables));
                }
                else if (type.IsArray && typeof(NamedVariable).IsAssignableFrom(type.GetElementType()))
                {
                    Array array = (Array)field.GetValue(target);
                    if (array == null)
                    {
                        field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                        continue;
                    }
                    for (int i = 0; i < array.Length; i++)
                    {
                        NamedVariable variable = (NamedVariable)array.GetValue(i);
                        if (variable == null && !type.GetElementType().IsAbstract)
                        {
                            variable = (NamedVariable)Activator.CreateInstance(type.GetElementType(), true);
                        }
                        if (variable != null)
                        {
                            array.SetValue(PrepareVariable(variable, variables), i);
                        }
                    }
                }
                else if (type == typeof(FsmOwnerDefault))
                {
                    FsmOwnerDefault ownerDefault = (FsmOwnerDefault)field.GetValue(target);
                    if (ownerDefault == null)
                    {
                        ownerDefault = new FsmOwnerDefault();
                        field.SetValue(target, ownerDefault);
                    }
                    ownerDefault.GameObject = (FsmGameObject)PrepareVariable(ownerDefault.GameObject ?? new FsmGameObject(), variables);
                }
                else if (type == typeof(FsmVar))
                {
                    FsmVar fsmVar = (FsmVar)field.GetValue(target);
                    if (fsmVar == null)
                    {
                        field.SetValue(target, new FsmVar());
                    }
                    else if (fsmVar.NamedVar != null)
                    {
                        fsmVar.NamedVar = PrepareVariable(fsmVar.NamedVar, variables);
                    }
                }
            }
        }

        private static bool IsVariableField(Type type)
        {
            if (type.IsArray)
            {
                type = type.GetElementType();
            }
            return typeof(NamedVariable).IsAssignableFrom(type) || type == typeof(FsmOwnerDefault) || type == typeof(FsmVar);
        }

        // A new action of the same type whose serialized fields copy the source's (variables copied too).
        internal static FsmStateAction Copy(FsmStateAction source)
        {
            FsmStateAction copy = (FsmStateAction)Activator.CreateInstance(source.GetType(), true);
            foreach (FieldInfo field in SerializedFields(source.GetType()))
            {
                field.SetValue(copy, CopyValue(field.GetValue(source)));
            }
            return copy;
        }

        private static object CopyValue(object value)
        {
            NamedVariable variable = value as NamedVariable;
            if (variable != null)
            {
                return variable.Clone();
            }
            FsmOwnerDefault ownerDefault = value as FsmOwnerDefault;
            if (ownerDefault != null)
            {
                return ownerDefault.Clone();
            }
            FsmVar fsmVar = value as FsmVar;
            if (fsmVar != null)
            {
                return new FsmVar(fsmVar.NamedVar == null ? null : fsmVar.NamedVar.Clone());
            }
            Array array = value as Array;
            if (array != null && typeof(NamedVariable).IsAssignableFrom(array.GetType().GetElementType()))
            {
                Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(CopyValue(array.GetValue(i)), i);
                }
                return arrayCopy;
            }
            // Arrays of other values are cloned shallowly, and any other value is returned as it
            // is, so objects of serializable classes are shared with the source. Unity's
            // Instantiate instead gives the copy its own instances.
            if (array != null)
            {
                return array.Clone();
            }
            return value;
        }

        // The FSM's variable of that name and type when the field names one; otherwise the field's own
        // object, with its own variable fields prepared.
        private static NamedVariable PrepareVariable(NamedVariable variable, FsmVariables variables)
        {
            if (variable.UseVariable && !string.IsNullOrEmpty(variable.Name))
            {
                NamedVariable bound = variables.Find(variable.Name, variable.GetType());
                if (bound != null)
                {
                    return bound;
                }
            }
            Prepare(variable, variables);
            return variable;
        }

        // An enum field left empty holds the zero value of the enum type its ObjectType names.
        private static void SetEnumType(FieldInfo field, NamedVariable variable)
        {
            FsmEnum fsmEnum = variable as FsmEnum;
            ObjectTypeAttribute objectType = field.GetCustomAttribute<ObjectTypeAttribute>();
            if (fsmEnum != null && objectType != null && objectType.ObjectType != null && objectType.ObjectType.IsEnum)
            {
                fsmEnum.Value = (Enum)Activator.CreateInstance(objectType.ObjectType);
            }
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Fields declared on FsmStateAction or NamedVariable themselves are never listed, so
            // Prepare and Copy leave them as the constructor sets them. Unity's serializer, by
            // contrast, also reads and copies serialized fields inherited from a base class.
            for (Type current = type; current != null && current != typeof(object) && current != typeof(FsmStateAction) && current != typeof(NamedVariable); current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (JsonUtility.IsSerializedField(field))
                    {
                        yield return field;
                    }
                }
            }
        }
    }
}
