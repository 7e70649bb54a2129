/*
 * Records each Unity log message received after Start. Start keeps the object across scene loads
 * and subscribes HandleLog, which stores each message with its time and adds the stack trace for
 * errors and exceptions. On quit the lines are written to Debug.log under Application.dataPath,
 * and write failures are ignored.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class Logger : MonoBehaviour
{
    const int LOG_COUNT_MAX = 50;
    public const string LogPath = "Debug.log";

    private List<string> _log = new List<string>();


    private void Start()
    {
        GameObject.DontDestroyOnLoad(gameObject);
        Application.logMessageReceived += HandleLog;
    }

    private void HandleLog(string message, string stackTrace, LogType type)
    {

        // Example: a message at 12.5 seconds is stored as "12.5000 - message".
        string timeMessage = Time.time.ToString("F4") + " - " + message;
        if (type == LogType.Exception || type == LogType.Error)
        {
            timeMessage += "\n" + stackTrace;
        }

        _log.Add(timeMessage);

        
    }

    public void ClearLogs()
    {
        _log.Clear();
    }

    private void OnApplicationQuit()
    {
        SaveLines();
    }

    private void SaveLines()
    {
        try {
            System.IO.File.WriteAllLines(Application.dataPath + "/" + LogPath, _log.ToArray());
        }
        catch(Exception) {  }
    }
}
