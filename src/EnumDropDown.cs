/*
 * Base class for a TMP dropdown that lists an enum's values. Initialize, which Awake calls unless
 * it has already run, builds the options, hooks onValueChanged, and then selects either a value
 * saved in SaveData under a per-type key or the subclass's initial value. Each change of selection
 * can be saved and is passed to OnSelectedEnum as an enum value. Dropdown indexes stand for
 * positions in _EnumArray, so the option order must match that array.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(TMP_Dropdown))]
public abstract class EnumDropDown<T> : MonoBehaviour where T : Enum
{
    public bool SaveSelectedValue = false;
    public CustomEnumLabel CustomDropdownLabels;

    [Serializable]
    public class CustomEnumLabel : SerializableEnumDictionary<T, I2.Loc.LocalizedString> { }

    protected TMP_Dropdown _dropdown;
    protected T[] _EnumArray;
    private bool _init;

    protected T _revertableValue;
    protected T _currentValue;

    protected abstract T GetInitialValue();
    protected abstract void OnSelectedEnum(T selectedValue);

    protected virtual void Awake()
    {
        // _init lets outside code call Initialize earlier without Awake repeating it.
        if (!_init)
        {
            Initialize();
        }
    }

    public virtual void Initialize()
    {
        _dropdown = GetComponent<TMP_Dropdown>();
        _EnumArray = (T[])Enum.GetValues(typeof(T));

        _dropdown.ClearOptions();
        _dropdown.AddOptions(CreateEnumOptions());

        _dropdown.onValueChanged.AddListener(OnSelectedEnumInternal);

        _init = true;
        if (SaveSelectedValue)
        {
            // The key is "EnumDropdown_" plus the full type name. The default is whatever the
            // dropdown's current index maps to.
            var savedValue = SaveData.GetString("EnumDropdown_" + typeof(T).ToString(), GetCurrentValue().ToString());
            // A saved value missing from the enum falls back to the current value.
            var selectedValue = Enum.IsDefined(typeof(T), savedValue) ? (T)Enum.Parse(typeof(T), savedValue) : GetCurrentValue();
            // The listener is already attached, so if this changes the index, OnSelectedEnum runs
            // here as well.
            _dropdown.value = Array.IndexOf(_EnumArray, selectedValue);
        }
        else
        {
            SetDropDownValue(GetInitialValue());
        }

        _dropdown.RefreshShownValue();
    }

    public T GetCurrentValue()
    {
        return _EnumArray[_dropdown.value];
    }

    public void SetDropDownValue(T enumValue)
    {
        _dropdown.value = Array.IndexOf(_EnumArray, enumValue);
    }

    public int GetDropdownValue(T enumValue)
    {
        return Array.IndexOf(_EnumArray, enumValue);
    }

    private void OnSelectedEnumInternal(int selectedValue)
    {
        if (SaveSelectedValue)
        {
            SaveData.SetString("EnumDropdown_" + typeof(T).ToString(), _EnumArray[selectedValue].ToString());
        }

        OnSelectedEnum(_EnumArray[selectedValue]);
    }

    private List<string> CreateEnumOptions()
    {
        List<string> options = new List<string>();
        // Options come from the dictionary entries in the order it yields them, and an entry whose
        // string is empty shows the enum name instead. Indexes match _EnumArray only if the
        // dictionary yields one entry per enum value in the same order.
        foreach (var label in CustomDropdownLabels)
        {
            if (string.IsNullOrEmpty(label.Value))
            {
                options.Add(label.Key.ToString());
            }
            else
            {
                options.Add(label.Value.ToString());
            }
        }
        return options;
    }
}
