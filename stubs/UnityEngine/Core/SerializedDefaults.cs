// Stand-in for the Unity engine's serializer defaults: when a component is added or a ScriptableObject is
// created, every serialized field (public or [SerializeField]) that is null and that the engine serializes by
// value (string, array, List<T>, [Serializable] class) gets an empty value ("" / empty array / empty list /
// new instance, filled the same way), as the engine gives it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializedDefaults
    {
        private const int MaxDepth = 7;

        internal static void Fill(object target)
        {
            Fill(target, 0);
        }

        private static void Fill(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!JsonUtility.IsSerializedField(f) || !JsonUtility.IsSerializableType(f.FieldType) || typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    Type ft = f.FieldType;
                    object value = f.GetValue(target);
                    if (value == null)
                    {
                        value = Empty(ft, depth);
                        if (value == null)
                        {
                            continue;
                        }
                        f.SetValue(target, value);
                    }
                    else if (!ft.IsPrimitive && !ft.IsEnum && !ft.IsArray && ft != typeof(string) && !(ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) && depth < MaxDepth)
                    {
                        // A struct is filled in its boxed copy, which then goes back into the field.
                        Fill(value, depth + 1);
                        if (ft.IsValueType)
                        {
                            f.SetValue(target, value);
                        }
                    }
                }
            }
        }

        private static object Empty(Type type, int depth)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (type.IsValueType || depth >= MaxDepth)
            {
                return null;
            }
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            object instance = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
            Fill(instance, depth + 1);
            return instance;
        }
    }
}
