using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;

/// <summary>
///     A way of storing data for easy lookup later
/// </summary>
public class AnalysedSession
{
    public string ID = "";
    public string ScenePath = "";
    public Dictionary<string, List<Dictionary<string, object>>> AllCustomInformation = new Dictionary<string, List<Dictionary<string, object>>>();
}

/// <summary>
/// Parses exported event log lines into sessions by reading fixed text patterns, not a JSON parser.
/// It expects one event per line, and all custom values must be quoted strings.
/// </summary>
public class AnalyticsParser
{
    protected const string NAME_IDENTIFIER = "\"name\":";
    protected const string SESSION_IDENTIFIER = "\"sessionid\":";
    protected const string CUSTOMPARAMS_IDENTIFIER = "\"custom_params\":";

    /// <summary>
    /// The list is shared and cleared on every Parse, so results from an earlier call change on the
    /// next call.
    /// </summary>
    protected static List<AnalysedSession> _sessions = null;

    public static List<AnalysedSession> Parse(string fileName)
    {
        if(_sessions == null)
        {
            _sessions = new List<AnalysedSession>();
        }

        _sessions.Clear();

        if (string.IsNullOrEmpty(fileName))
        {
            return _sessions;
        }
        string[] lines = File.ReadAllLines(fileName);
        foreach (string line in lines)
        {
            int pos = line.IndexOf(SESSION_IDENTIFIER);
            // Skips the opening quote, with no space after the colon. For "sessionid":"abc", pos
            // lands on a.
            pos += SESSION_IDENTIFIER.Length + 1; //Account for space
            int compare = line.IndexOf("\"", pos);
            string ses = line.Substring(pos, compare - pos);
            AnalysedSession session = null;
            foreach (AnalysedSession analysed in _sessions)
            {
                if (analysed.ID == ses)
                {
                    session = analysed;
                    break;
                }
            }

            if (session == null)
            {
                session = new AnalysedSession();
                session.ID = ses;
                _sessions.Add(session);
            }

            pos = line.IndexOf(NAME_IDENTIFIER);
            pos += NAME_IDENTIFIER.Length + 1; //Account for space
            compare = line.IndexOf("\"", pos);
            string eventName = line.Substring(pos, compare - pos);

            Dictionary<string, object> customInfo = new Dictionary<string, object>();
            pos = line.IndexOf(CUSTOMPARAMS_IDENTIFIER) + CUSTOMPARAMS_IDENTIFIER.Length;
            // Skips the opening brace and the first key's quote, with no space after the colon.
            pos += 2; // Account for ':' and opening '{' with no space
            do
            {
                int next = line.IndexOf("\"", pos);
                string key = line.Substring(pos, next - pos);
                pos = next;
                pos += 3; // closing quote, colon and opening quote with no spaces

                int end = line.IndexOf("\"", pos);
                string val = line.Substring(pos, end - pos);

                // Values are kept as strings, so numbers and vectors must be converted by the
                // reader. A key that repeats on one line throws.
                customInfo.Add(key, val);
                pos = end;
                pos += 3; // closing quote, comma and opening quote with no spaces
            }
            while (line[pos - 2] != '}'); // Check curly brace at the end

            if (session.AllCustomInformation.ContainsKey(eventName))
            {
                session.AllCustomInformation[eventName].Add(customInfo);
            }
            else
            {
                List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
                list.Add(customInfo);
                session.AllCustomInformation.Add(eventName, list);
            }
        }

        return _sessions;
    }
}
