/*
 * Wraps arrays in an object with a single Items field so JsonUtility can read and write them;
 * input must have the form {"Items":[...]}.
 */
using UnityEngine;

public class JsonArrayHelper
{
    [System.Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }
         
    public static T[] FromJson<T>(string json)
    {
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
        return wrapper != null ? wrapper.Items : null;
    }
 
    public static string ToJson<T>(T[] array)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return JsonUtility.ToJson(wrapper);
    }     
}
