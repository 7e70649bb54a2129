/*
 * Static helpers for scenes and the file system: breadth-first searches through a Transform's
 * descendants by name or tag, collection of children and components, a walk up to a named parent,
 * and slash-separated hierarchy paths. It also wraps System.IO directory calls, checks names for
 * allowed characters, and copies components by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

public static class ZENMERENUtility
{
    public static Transform FindDeepChild(this Transform aParent, string aName)
    {
        // Breadth-first: the parent itself is checked first, then its children, then
        // grandchildren, so the shallowest match wins; returns null if nothing matches.
        var result = new Queue<Transform>();
        result.Enqueue(aParent);
        while (result.Count > 0)
        {
            var c = result.Dequeue();
            if (c.name == aName)
                return c;
            foreach (Transform t in c)
                result.Enqueue(t);
        }
        return null;
    }

    public static Transform FindDeepChildWithTag(this Transform parent, string tag)
    {
        // Same breadth-first order as FindDeepChild, comparing tags, with the root included.
        var result = new Queue<Transform>();
        result.Enqueue(parent);
        while (result.Count > 0)
        {
            var c = result.Dequeue();
            if (c.tag == tag)
                return c;
            foreach (Transform t in c)
                result.Enqueue(t);
        }
        return null;
    }

    public static void GetChildren(Transform parent, ref List<Transform> output)
    {
        // Pre-order: each transform is added before its descendants, so the given parent comes
        // first; output is appended to, not cleared.
        output.Add(parent);
        
        for (int i = 0; i < parent.childCount; i++)
        {
            GetChildren(parent.GetChild(i),ref output);   
        }
    }

    public static void GetComponentsOnlyInChildren<T>(Transform parent, ref List<T> output) where T: Component
    {
        // Starting from each direct child leaves out components on parent itself while still
        // finding all deeper ones; inactive objects are left out by default.
        foreach (Transform child in parent.transform)
        {
            foreach (T component in child.GetComponentsInChildren<T>())
            {
                output.Add(component);
            }
        }
    }

    public static Vector2 CounterParentScale(Transform parent)
    {
        // Reciprocal of the parent's local X and Y scale, so (2, 0.5) gives (0.5, 2); no parent
        // gives (1, 1).
        return parent ? new Vector2(1/parent.localScale.x,1/parent.localScale.y) : Vector2.one;
    }

    public static Transform GetParentWithName(this Transform transform, string name)
    {
        // Only ancestors are compared, nearest first; the transform's own name is never checked.
        while (transform.parent)
        {
            if (transform.parent.name==name)
            {
                return transform.parent;
            }
            transform = transform.parent;
        }

        return null;
    }

    public static string[] GetAllFoldersAtLocation(string location)
    {
        return System.IO.Directory.GetDirectories(location);
    }

    public static string[] GetAllFilesAtLocation(string location)
    {
        return System.IO.Directory.GetFiles(location);
    }

    public static string[] GetAllFilesWithPrefix(string prefix)
    {
        string[] fu=System.IO.Directory.GetFiles(Application.dataPath);
        return fu;
    }

    /// <summary>
    /// Will create folder if it doesn't exist.
    /// Folder will be created in project folder(same folder that assets folder belongs to)
    /// </summary>
    /// <param name="folderLocation">Relative to project folder.</param>
    public static void CreateFolder(string folderLocation)
    {
        // An empty path is skipped, and so is one that already exists.
        if (!System.IO.Directory.Exists(folderLocation) && folderLocation!="")
        {
            Directory.CreateDirectory(folderLocation);
        }
    }
    /// <summary>
    /// Try to avoid trying patterns with non ascii names.
    /// </summary>
    public static bool ContainsIllegalCharacters(string name)
    {
        // True unless the whole name is one or more letters of any script, digits 0-9 or
        // whitespace, so an empty name counts as illegal.
        return !Regex.IsMatch(name,@"^[\p{L}0-9\s]+$");
    }

    public static string GetPathInHierarchy(GameObject gameObject)
    {
        string str = gameObject.name;
        if (gameObject.transform.parent)
        {
            RecursiveAddParentToPath(ref str, gameObject.transform.parent.gameObject);
        }

        return str;
    }

    public static void RecursiveAddParentToPath(ref string path, GameObject gameObject)
    {
        // Prefixes each ancestor's name in turn, so Root > Arm > Hand gives "Root/Arm/Hand".
        path = gameObject.name + "/" + path;
        if (gameObject.transform.parent)
        {
            RecursiveAddParentToPath(ref path, gameObject.transform.parent.gameObject);
        }
    }

    public static T CopyComponent<T>(T original, GameObject destination, bool destroyOriginal = false) where T : Component
    {
        System.Type type = typeof(T);

        // An existing T on the destination is reused; otherwise one is added. Public fields and
        // writable public properties are then copied by reflection, including inherited ones such
        // as name and tag.
        Component copy = destination.GetComponent<T>();
        if (!copy)
        {
            copy=destination.AddComponent(type);
        }

        if (original != null)
        {
            // Clone fields
            foreach (FieldInfo info in type.GetFields())
            {
                info.SetValue(copy, info.GetValue(original));
            }
            // Clone properties
            foreach (PropertyInfo info in type.GetProperties())
            {
                if (info.CanWrite)
                {
                    info.SetValue(copy, info.GetValue(original));
                }
            }
            // The original is destroyed only after its values are copied, and only when it is
            // non-null; DestroyImmediate removes it at once rather than at the end of the frame.
            if (destroyOriginal)
            {
                Object.DestroyImmediate(original);

            }
        }

        return copy as T;
    }
}
