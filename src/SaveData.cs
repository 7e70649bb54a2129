/*
 * Keeps key-value save data in three in-memory dictionaries for ints, floats and strings, mirrors
 * each write into PlayerPrefs, and stores the dictionaries as a JSON array in a file under the
 * persistent data path. Init must run first: it loads the file and wipes everything if the stored
 * version differs from the current one. Reads fall back to PlayerPrefs and then to the given
 * default, and cache the result. Writes reach memory and PlayerPrefs at once, but the file is
 * rewritten only when WriteSaveData runs while IsDirty is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Rewired;

using Object = UnityEngine.Object;

public class SaveData
{
    /// <summary>
    /// Compared with the stored SaveDataVersion key on Init; any mismatch deletes all saved data.
    /// </summary>
    private static int _saveDataVersion = 2;
    
    private static Dictionary<string, int> _savedIntData = new Dictionary<string, int>();
    private static Dictionary<string, float> _savedFloatData = new Dictionary<string, float>();
    private static Dictionary<string, string> _savedStringData = new Dictionary<string, string>();
    
    private static readonly string _savePath = Application.persistentDataPath + "/savedData.sav";

    /// <summary>
    /// Set by writes, deletions and by reads that cache a new key; cleared only by WriteSaveData.
    /// </summary>
    public static bool IsDirty = false;

    public static void Init()
    {
        if (!File.Exists(_savePath))
        {
            // Creates an empty file on first run. The dictionaries then stay empty, so the version
            // check below finds nothing stored and reads the key from PlayerPrefs, falling back to
            // 0.
            File.Create(_savePath).Close();
        }
        else
        {
            StreamReader reader = new StreamReader(_savePath);
            string json = reader.ReadToEnd();
            if (!string.IsNullOrEmpty(json))
            {
                // Entries are merged into the existing dictionaries; a later duplicate key
                // overwrites an earlier one.
                ArrayToDictionary(JsonArrayHelper.FromJson<SaveInfo>(json));
            }

            reader.Close();
        }

        if (_savedIntData == null) { _savedIntData = new Dictionary<string, int>(); }
        if (_savedFloatData == null) { _savedFloatData = new Dictionary<string, float>(); }
        if (_savedStringData == null) { _savedStringData = new Dictionary<string, string>(); }
        
        // When a version is neither found in the file nor in PlayerPrefs, it reads as 0, which
        // differs from the current version and triggers the wipe.
        if (GetInt(SaveDataDefines.SaveDataVersion, 0) != _saveDataVersion)
        {
            Debug.LogWarning("Save Data version was changed. Deleting progress!");
            
            DeleteAll();
            SetInt(SaveDataDefines.SaveDataVersion, _saveDataVersion);
        }
    }

    /// <summary>
    /// Tag saved with each entry to choose which dictionary it is loaded into.
    /// </summary>
    enum DataType : byte {i,f,s }
    /// <summary>
    /// Public fields so the JSON helper can serialize each entry as key, text value and type tag.
    /// </summary>
    [System.Serializable]
    struct SaveInfo
    {
        public string Key;
        public string Val;
        public DataType Type;

        public SaveInfo(string key, string val, DataType type)
        {
            this.Key = key;
            this.Val = val;
            this.Type = type;
        }
    }
    private static SaveInfo[] DictionaryToArray()
    {
        if (_savedIntData == null || _savedFloatData == null || _savedStringData == null) { return new SaveInfo[0]; }

        // Sized for every entry; the order is floats, then ints, then strings. A key present in
        // two dictionaries produces two entries.
        SaveInfo[] output = new SaveInfo[_savedIntData.Count + _savedFloatData.Count + _savedStringData.Count];
        
        int counter = 0;
        foreach (KeyValuePair<string, float> item in _savedFloatData)
        {
            // Numbers are written with ToString and read back with Parse, both of which use the
            // current culture.
            output[counter++] = new SaveInfo(item.Key, item.Value.ToString(), DataType.f);
        }
        foreach (KeyValuePair<string, int> item in _savedIntData)
        {
            output[counter++] = new SaveInfo(item.Key, item.Value.ToString(), DataType.i);
        }
        foreach (KeyValuePair<string, string> item in _savedStringData)
        {
            output[counter++] = new SaveInfo(item.Key, item.Value.ToString(), DataType.s);
        }

        return output;
    }

    private static void ArrayToDictionary(SaveInfo[] saveInfo)
    {
        if (saveInfo == null) { return; }
        foreach (SaveInfo data in saveInfo)
        {
            switch (data.Type)
            {
                case DataType.i:
                    // A Val that is not a valid number makes Parse throw, which aborts the load.
                    _savedIntData[data.Key] = int.Parse(data.Val);
                    break;
                case DataType.f:
                    _savedFloatData[data.Key] = float.Parse(data.Val);
                    break;
                case DataType.s:
                    _savedStringData[data.Key] = data.Val;
                    break;
                default:
                    break;
            }
        }
    }

    public static void SetFloat(string key, float value)
    {
        _savedFloatData[key] = value;
        PlayerPrefs.SetFloat(key, value);
        // Only flags the file for the next WriteSaveData; nothing is written to disk here.
        PlatformBasedSaving();
    }

    public static void SetInt(string key, int value)
    {
        _savedIntData[key] = value;
        PlayerPrefs.SetInt(key, value);
        PlatformBasedSaving();
    }

    public static void SetString(string key, string value)
    {
        _savedStringData[key] = value;
        PlayerPrefs.SetString(key, value);
        PlatformBasedSaving();
    }
    
    protected static void PlatformBasedSaving()
    {
        IsDirty = true;
    }

    public static void WriteSaveData()
    {
        if (IsDirty)
        {
            // The writer replaces the whole file with the full contents of all three dictionaries.
            StreamWriter writer = new StreamWriter(_savePath);
            string json = JsonArrayHelper.ToJson(DictionaryToArray());
            writer.Write(json);
            writer.Close();

            IsDirty = false;
        }
    }

    /// <summary>
    /// Also resets key bindings and marks the data dirty, so the cleared state is written on the
    /// next WriteSaveData. The version stays stamped, so what is saved afterwards is not wiped on
    /// the next Init.
    /// </summary>
    public static void DeleteAll()
    {
        // PlayerPrefs is cleared too, because reads would otherwise fall back to the old values
        // there.
        PlayerPrefs.DeleteAll();
        _savedStringData.Clear();
        _savedFloatData.Clear();
        _savedIntData.Clear();
        ResetInputsToDefault();
        SetInt(SaveDataDefines.SaveDataVersion, _saveDataVersion);
        
        PlatformBasedSaving();
    }

    public static void ResetInputsToDefault()
    {
        // To make sure we take the newest mappings after the linked XML files are modified,
        // there are 2 ways to go about this from code:
        // 1. Simply do not save any modifications to mappings in the saved XML. That way,
        // the original linked XML is always used and the gameplay players get new mappings
        // after an update.
        // 2. Load the maps anyway, which will override an saved changed.
        // The second is a bit more complicated, so we'll just pick option 1.
        
        if (!ReInput.isReady)
            return;

        // Skipped when ReInput is not ready, so no bindings are reset in that case.
        IList<Player> allPlayers = ReInput.players.Players;
        for (int i = 0; i < allPlayers.Count; i++)
        {
            Player player = allPlayers[i];
            
            // Same reasoning as option 1, we always want to overwrite the loaded keybinds.
            
            player.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
            player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
            player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
        }
    }
    
    public static void DeleteKey(string key)
    {
        // Removed from every dictionary holding the key; IsDirty is set only if something was
        // actually removed.
        if (_savedIntData.ContainsKey(key))
        {
            _savedIntData.Remove(key);
            IsDirty = true;
        }

        if (_savedFloatData.ContainsKey(key))
        {
            _savedFloatData.Remove(key);
            IsDirty = true;
        }

        if (_savedStringData.ContainsKey(key))
        {
            _savedStringData.Remove(key);
            IsDirty = true;
        }

        // Always removed from PlayerPrefs, so a later read falls back to the default.
        PlayerPrefs.DeleteKey(key);
    }

    /// <summary>
    /// First read of a key caches the PlayerPrefs value, or the default, and later reads ignore the
    /// default. For example GetFloat("x", 5) on a new key returns 5, and then GetFloat("x", 7)
    /// still returns 5. HasKey is true from then on.
    /// </summary>
    public static float GetFloat(string key, float defaultValue = 0)
    {
        if (!_savedFloatData.ContainsKey(key))
        {
            _savedFloatData[key] = PlayerPrefs.GetFloat(key, defaultValue);
            IsDirty = true;
        }

        return _savedFloatData[key];
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        if (!_savedIntData.ContainsKey(key))
        {
            _savedIntData[key] = PlayerPrefs.GetInt(key, defaultValue);
            IsDirty = true;
        }

        return _savedIntData[key];
    }

    public static string GetString(string key, string defaultValue = "")
    {
        if (!_savedStringData.ContainsKey(key))
        {
            _savedStringData[key] = PlayerPrefs.GetString(key, defaultValue);
            IsDirty = true;
        }

        return _savedStringData[key];
    }

    public static bool HasKey(string key)
    {
        // Also true after a Get call has cached a default, because the default is stored.
        return _savedStringData.ContainsKey(key) || _savedFloatData.ContainsKey(key) || _savedIntData.ContainsKey(key) || PlayerPrefs.HasKey(key);
    }

    public static bool GetBool(string key, bool defaultValue = true)
    {
        // Only a stored 1 is true; 2 reads as false, unlike Options, where any nonzero value
        // counts as true.
        return GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    public static void SetBool(string key, bool value)
    {
        SetInt(key, value ? 1 : 0);
    }

    public static T GetEnum<T>(string key, T defaultValue = default(T)) where T : System.Enum 
    {
        // The (int)(object) unboxing works only for enums whose underlying type is int; other
        // underlying types throw InvalidCastException.
        return (T)(object)GetInt(key, (int)(object)defaultValue);
    }

    public static void SetEnum<T>(string key, T value) where T : System.Enum
    {
        SetInt(key, (int)(object)value);
    }

    public static void OutputSaveData()
    {
    }

    private static void AppendString(string key, ref string output)
    {
        // Calls GetString, so an absent key is cached as "" and marks the data dirty.
        output = output + key + " : " + GetString(key, "") + "\n";
    }

    private static void AppendInt(string key, ref string output)
    {
        output = output + key + " : " + GetInt(key, 0).ToString() + "\n";
    }

    private static void AppendFloat(string key, ref string output)
    {
        output = output + key + " : " + GetFloat(key, 0f).ToString() + "\n";
    }

    private static void AppendBool(string key, ref string output)
    {
        output = output + key + " : " + GetBool(key, true).ToString() + "\n";
    }
}
