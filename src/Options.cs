/*
 * Holds the game's option values in static state, loads them from SaveData and saves them back,
 * and pushes them to Unity's screen, vsync and frame-rate settings. Toggles, sliders and audio
 * volumes live in enum-keyed dictionaries, and resolution, window mode and frame rate live in
 * properties. Each setter marks the options dirty only when the value actually changes. A load
 * fills the values and clears the dirty flag, ApplyVideoOptions pushes them to the engine, and
 * SaveAllOptions writes them back only if something changed since. UI code hooks in through the
 * public delegate fields, which the Apply, Restore, Revert and confirm methods only raise.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Options
{
    public delegate void OnApplyEvent();
    public delegate void OnRestoreDefaultEvent();
    public delegate void OnChangedSettingEvent();

    /// <summary>
    /// Current toggle values. Loading replaces every entry; the initial contents match the defaults
    /// below.
    /// </summary>
    private static SerializableEnumDictionary<ToggleOptions, bool> _toggleValue = new SerializableEnumDictionary<ToggleOptions, bool>()
    {
        {ToggleOptions.Subtitles,true },
        {ToggleOptions.Gore,true },
        {ToggleOptions.Vsync, false },
        {ToggleOptions.Fps, false },
        {ToggleOptions.AimAssist, true },
        {ToggleOptions.HorizontalAimSnap, true},
    };

    /// <summary>
    /// readonly only fixes the reference, so the entries themselves can still be changed at
    /// runtime. RestoreAllToDefault and both loaders read from this table.
    /// </summary>
    public static readonly SerializableEnumDictionary<ToggleOptions, bool> DEFAULT_TOGGLEVALUE = new SerializableEnumDictionary<ToggleOptions, bool>()
    {
        {ToggleOptions.Subtitles,true },
        {ToggleOptions.Gore,true },
        {ToggleOptions.Vsync,false },
        {ToggleOptions.Fps, false },
        {ToggleOptions.AimAssist, true },
        {ToggleOptions.HorizontalAimSnap, true}
    };
    
    public static void SetToggleValue(ToggleOptions option,bool value)
    {
        // The value is stored either way, but only a real change sets the dirty flag. Setting Gore
        // to true when it is already true leaves a clean state clean.
        if (_toggleValue[option] != value)
        {
            SetDirty();
        }

        _toggleValue[option] = value;
    }

    public static bool GetToggleValue(ToggleOptions option)
    {
        return _toggleValue[option];
    }

    /// <summary>
    /// Gates SaveAllOptions. Both loaders and SaveAllOptions clear it.
    /// </summary>
    private static bool _isDirty = false;

    public static void SetDirty()
    {
        _isDirty = true;
    }
    #region Resolution
    
    /// <summary>
    /// Initialized from a const, so declaring the constant after this field does not matter.
    /// </summary>
    private static int _selectedResolutionWidth = DEFAULT_SelectedResolutionWidth;
    /// <summary>
    /// The defaults are 1920 wide and 1080 high, so restoring defaults gives a landscape size.
    /// </summary>
    public const int DEFAULT_SelectedResolutionWidth = 1920;
    
    private static int _selectedResolutionHeight = DEFAULT_SelectedResolutionHeight;
    public const int DEFAULT_SelectedResolutionHeight = 1080;

    public static int SelectedResolutionWidth
    {
        get => _selectedResolutionWidth;
        set
        {
            // Same change-only dirty rule as the toggles.
            if (value != _selectedResolutionWidth)
            {
                SetDirty();
            }

            _selectedResolutionWidth = value;
        }
    }

    public static int SelectedResolutionHeight
    {
        get => _selectedResolutionHeight;
        set
        {
            if (value != _selectedResolutionHeight)
            {
                SetDirty();
            }

            _selectedResolutionHeight = value;
        }
    }

    private static FullScreenMode _windowModeSetting = DEFAULT_WindowMode;
    /// <summary>
    /// Used both as the startup value and as the load fallback when no window mode was saved.
    /// </summary>
    public const FullScreenMode DEFAULT_WindowMode = FullScreenMode.ExclusiveFullScreen;
    public static FullScreenMode WindowModeSetting
    {
        get => _windowModeSetting;
        set
        {
            if (value != _windowModeSetting)
            {
                SetDirty();
            }

            _windowModeSetting = value;
        }
    }

    private static FramerateSetting _framerateSetting = DEFAULT_FramerateSetting;
    /// <summary>
    /// global:: is needed because inside this class the name FramerateSetting refers to the
    /// property below, not the enum type.
    /// </summary>
    public const FramerateSetting DEFAULT_FramerateSetting = global::FramerateSetting.Unlimited;
    public static FramerateSetting FramerateSetting
    {
        get => _framerateSetting;
        set
        {
            if (value != _framerateSetting)
            {
                SetDirty();
            }

            _framerateSetting = value;
        }
    }

    #endregion
    
    
    /// <summary>
    /// Current slider values as whole numbers. CustomFramerate is only used by ApplyVideoOptions
    /// when the frame-rate setting is Custom.
    /// </summary>
    private static SerializableEnumDictionary<SliderOptions, int> _sliderValue = new SerializableEnumDictionary<SliderOptions, int>()
    {
        {SliderOptions.CustomFramerate,120 },
        {SliderOptions.MouseSensitivity,1 },
        {SliderOptions.CameraShakeIntensity,10 },
        {SliderOptions.ControllerVibrationIntensity, 6 }
    };

    public static readonly SerializableEnumDictionary<SliderOptions, int> DEFAULT_SLIDERVALUE = new SerializableEnumDictionary<SliderOptions, int>()
    {
        {SliderOptions.CustomFramerate,120 },
        {SliderOptions.MouseSensitivity,1 },
        {SliderOptions.CameraShakeIntensity,10 },
        {SliderOptions.ControllerVibrationIntensity, 6 }
    };

    public static void SetSliderValue(SliderOptions option, int value)
    {
        if(_sliderValue[option] != value)
        {
            SetDirty();
        }

        _sliderValue[option] = value;
    }

    public static int GetSliderValue(SliderOptions option)
    {
        return _sliderValue[option];
    }

    private static SerializableEnumDictionary<AudioTypes, float> _audioVolumes = new SerializableEnumDictionary<AudioTypes, float>()
    {
        {AudioTypes.Master, DEFAULT_Volume },
        {AudioTypes.Music, DEFAULT_Volume },
        {AudioTypes.Effects, DEFAULT_Volume },
        {AudioTypes.Background, DEFAULT_Volume },
        {AudioTypes.Voice, DEFAULT_Volume }
    };
    
    public static SerializableEnumDictionary<AudioTypes, string> AudioVolumeParamName = new SerializableEnumDictionary<AudioTypes, string>()
    {
        {AudioTypes.Master, "MasterVolume"},
        {AudioTypes.Music, "MusicVolume"},
        {AudioTypes.Effects, "EffectsVolume"},
        {AudioTypes.Background, "BackgroundVolume"},
        {AudioTypes.Voice,"VoiceVolume"}
    };
    
    public const float DEFAULT_Volume = 1;

    /// <summary>
    /// Unlike the other settings, volume reaches the audio side immediately, without waiting for an
    /// apply call.
    /// </summary>
    public static void SetAudioVolume(AudioTypes type, float value)
    {
        if(value != _audioVolumes[type])
        {
            SetDirty();
        }

        _audioVolumes[type] = value;

        AudioManager.SetVolume(type, value);
    }

    public static float GetAudioVolume(AudioTypes type)
    {
        return _audioVolumes[type];
    }

    public static void LoadAndApply()
    {
        LoadOptions();
        ApplyVideoOptions();
    }
    
    /// <summary>
    /// Does the same work as LoadOptions followed by ApplyVideoOptions, but yields after each
    /// option so that, run as a coroutine, the load is spread over frames. Neither loader calls
    /// AudioManager.SetVolume, because both write _audioVolumes directly.
    /// </summary>
    public static IEnumerator LoadAndApplyAsync()
    {
        foreach (SliderOptions option in Enum.GetValues(typeof(SliderOptions)))
        {
            _sliderValue[option] = SaveData.GetInt(option.ToString(), DEFAULT_SLIDERVALUE[option]);
            yield return null;
        }
        foreach (ToggleOptions option in Enum.GetValues(typeof(ToggleOptions)))
        {
            // Any nonzero stored int reads as true, so a stored 2 gives true.
            _toggleValue[option] = SaveData.GetInt(option.ToString(), DEFAULT_TOGGLEVALUE[option] ? 1 : 0) != 0;

            yield return null;
        }
        foreach (AudioTypes type in Enum.GetValues(typeof(AudioTypes)))
        {
            _audioVolumes[type] = SaveData.GetFloat(type.ToString(), DEFAULT_Volume);
            yield return null;
        }

        // Goes through the property setter, which can set the dirty flag during a load; the flag
        // is cleared again at the end.
        WindowModeSetting = (FullScreenMode)SaveData.GetInt(SaveDataDefines.Options_WindowMode, (int)DEFAULT_WindowMode);
        yield return null;
        FramerateSetting = (FramerateSetting)SaveData.GetInt(SaveDataDefines.Options_Framerate, (int)DEFAULT_FramerateSetting);
        yield return null;
        LoadResolutionSetting();
        yield return null;

        // Loaded values match what is stored, so nothing is pending to save.
        _isDirty = false;
        ApplyVideoOptions();
        yield return null;
    }
    
    /// <summary>
    /// Each key is the enum member's name, for example SliderOptions.MouseSensitivity is stored
    /// under "MouseSensitivity". A missing key yields the default table's value.
    /// </summary>
    public static void LoadOptions()
    {
        foreach (SliderOptions option in Enum.GetValues(typeof(SliderOptions)))
        {
            _sliderValue[option] = SaveData.GetInt(option.ToString(), DEFAULT_SLIDERVALUE[option]);
        }
        foreach (ToggleOptions option in Enum.GetValues(typeof(ToggleOptions)))
        {
            _toggleValue[option] = SaveData.GetInt(option.ToString(), DEFAULT_TOGGLEVALUE[option] ? 1 : 0) != 0;
        }
        foreach (AudioTypes type in Enum.GetValues(typeof(AudioTypes)))
        {
            _audioVolumes[type] = SaveData.GetFloat(type.ToString(), DEFAULT_Volume);
        }

        WindowModeSetting = (FullScreenMode)SaveData.GetInt(SaveDataDefines.Options_WindowMode, (int)DEFAULT_WindowMode);
        FramerateSetting = (FramerateSetting)SaveData.GetInt(SaveDataDefines.Options_Framerate, (int)DEFAULT_FramerateSetting);
        LoadResolutionSetting();

        _isDirty = false;
    }

    /// <summary>
    /// Saved resolution wins only when both width and height exist. Otherwise the monitor's current
    /// resolution, for example 2560x1440, is adopted and written to SaveData at once, so later
    /// HasKey checks succeed.
    /// </summary>
    public static void LoadResolutionSetting()
    {
        if (SaveData.HasKey(SaveDataDefines.Options_ResolutionWidth) && SaveData.HasKey(SaveDataDefines.Options_ResolutionHeight))
        {
            SelectedResolutionWidth = SaveData.GetInt(SaveDataDefines.Options_ResolutionWidth, 0);
            SelectedResolutionHeight = SaveData.GetInt(SaveDataDefines.Options_ResolutionHeight, 0);
            return;
        }
        
        Resolution currentResolution = Screen.currentResolution;
        SelectedResolutionWidth = currentResolution.width;
        SelectedResolutionHeight = currentResolution.height;

        SaveData.SetInt(SaveDataDefines.Options_ResolutionWidth, SelectedResolutionWidth);
        SaveData.SetInt(SaveDataDefines.Options_ResolutionHeight, SelectedResolutionHeight);
    }

    /// <summary>
    /// Goes through SaveData's setters, which update memory and PlayerPrefs and mark SaveData
    /// dirty; the file itself is only written by SaveData.WriteSaveData.
    /// </summary>
    public static void SaveAllOptions()
    {
        if (_isDirty)
        {
            foreach (SliderOptions option in Enum.GetValues(typeof(SliderOptions)))
            {
                SaveData.SetInt(option.ToString(), _sliderValue[option]);
            }
            foreach (ToggleOptions option in Enum.GetValues(typeof(ToggleOptions)))
            {
                SaveData.SetInt(option.ToString(), _toggleValue[option] ? 1 : 0);
            }
            foreach (AudioTypes type in Enum.GetValues(typeof(AudioTypes)))
            {
                SaveData.SetFloat(type.ToString(), _audioVolumes[type]);
            }

            SaveData.SetInt(SaveDataDefines.Options_ResolutionWidth, SelectedResolutionWidth);
            SaveData.SetInt(SaveDataDefines.Options_ResolutionHeight, SelectedResolutionHeight);
            SaveData.SetInt(SaveDataDefines.Options_Framerate, (int)FramerateSetting);
            SaveData.SetInt(SaveDataDefines.Options_WindowMode, (int)WindowModeSetting);
        }

        // Cleared even when nothing was written, which is harmless because the flag was already
        // false then.
        _isDirty = false;
    }

    public static void ApplyOptions()
    {
        OnApply?.Invoke();
    }

    /// <summary>
    /// Order: OnApply listeners run first, then the resolution and window mode, then frame pacing.
    /// </summary>
    public static void ApplyVideoOptions()
    {
        ApplyOptions();

        ApplyResolutionSetting();

        if (_toggleValue[ToggleOptions.Vsync])
        {
            // With vsync on, targetFrameRate is left at whatever it was last set to.
            QualitySettings.vSyncCount = 1;
        }
        else
        {
            QualitySettings.vSyncCount = 0;

            // Compared as ints because the left side is the property and the right side is the
            // enum member named through global::.
            if ((int)FramerateSetting == (int)global::FramerateSetting.Custom)
            {
                Application.targetFrameRate = _sliderValue[SliderOptions.CustomFramerate];

            }
            else
            {
                // The enum's numeric value is passed directly as the target frame rate.
                Application.targetFrameRate = (int)FramerateSetting;
            }
        }
    }

    /// <summary>
    /// Starts from the monitor's current mode, so without saved keys the resolution stays unchanged
    /// and only the window mode is applied. The refresh rate always comes from the current mode.
    /// </summary>
    public static void ApplyResolutionSetting()
    {
		Resolution currentResolution = Screen.currentResolution;
		if (SaveData.HasKey(SaveDataDefines.Options_ResolutionWidth) && SaveData.HasKey(SaveDataDefines.Options_ResolutionHeight))
		{
			currentResolution.width = SelectedResolutionWidth;
			currentResolution.height = SelectedResolutionHeight;
        }
        FullScreenMode currentWindowMode = WindowModeSetting;
        int currentRefreshRate = currentResolution.refreshRate;
        Screen.SetResolution(currentResolution.width, currentResolution.height, currentWindowMode, currentRefreshRate);
    }
    
    #region Restore

    public static int GetDefault(SliderOptions option)
    {
        return DEFAULT_SLIDERVALUE[option];
    }
    public static bool GetDefault(ToggleOptions option)
    {
        return DEFAULT_TOGGLEVALUE[option];
    }
    /// <summary>
    /// Every audio type shares the same default, which equals DEFAULT_Volume.
    /// </summary>
    public static float GetDefault(AudioTypes type)
    {
        return 1f;
    }

    /// <summary>
    /// Goes through the setters, so only changed values set the dirty flag and volumes reach
    /// AudioManager immediately. Resolution becomes 1920x1080, not the monitor's size as on first
    /// load, and video changes take effect only on ApplyVideoOptions. Nothing is saved here.
    /// </summary>
    public static void RestoreAllToDefault()
    {
        foreach (SliderOptions option in Enum.GetValues(typeof(SliderOptions)))
        {
            SetSliderValue(option, GetDefault(option));
        }
        foreach (ToggleOptions option in Enum.GetValues(typeof(ToggleOptions)))
        {
            SetToggleValue(option, GetDefault(option));
        }
        foreach (AudioTypes type in Enum.GetValues(typeof(AudioTypes)))
        {
            SetAudioVolume(type, GetDefault(type));
        }

        SelectedResolutionWidth = DEFAULT_SelectedResolutionWidth;
        SelectedResolutionHeight = DEFAULT_SelectedResolutionHeight;
        FramerateSetting = DEFAULT_FramerateSetting;
        WindowModeSetting = DEFAULT_WindowMode;
    }

    #endregion
    /// <summary>
    /// Only raises the event; values change only if a listener calls RestoreAllToDefault or the
    /// setters.
    /// </summary>
    public static void RestoreDefault()
    {
        OnRestoreDefault?.Invoke();
    }

    public static void RevertSettings()
    {
        OnRevert?.Invoke();
    }

    public static void AppliedConfirmed()
    {
        OnAppliedConfirmed?.Invoke();
    }

    /// <summary>
    /// Public fields, so assigning one with = replaces all earlier subscribers, while += adds one.
    /// </summary>
    public static OnRestoreDefaultEvent OnRestoreDefault;
    public static OnRestoreDefaultEvent OnRevert;
    public static OnApplyEvent OnApply;
    public static OnApplyEvent OnAppliedConfirmed;
}
