/*
 * Adds rotation of a 2D vector about Z and parsing of text shaped like "(x, y)" into a Vector2.
 */
using System;
using UnityEngine;


public static class Vector2Extension
{
   public static Vector2 Rotate(this Vector2 v, float degrees) {
        return Quaternion.Euler(0, 0, degrees) * v;
    }
   
   public static Vector2 FromString(string str)
   {
       string[] strings = str.Split(',');
       
       // "(1.5, 2)" splits into "(1.5" and " 2)", which these lines trim to "1.5" and " 2".
       strings[0] = strings[0].Remove(0,1);
       strings[1] = strings[1].Remove(strings[1].Length - 1, 1);
       float x = Convert.ToSingle(strings[0]);
       float y = Convert.ToSingle(strings[1]);
       return new Vector2(x, y);
   }
}
