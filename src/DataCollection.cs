/*
 * Forwards one named event and its parameter dictionary to Unity Analytics as a custom event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class DataCollection : MonoBehaviour
{
    public static void ReportEvent(string eventName, IDictionary<string, object> information)
    {
        Analytics.CustomEvent(eventName, information);
    }
}
