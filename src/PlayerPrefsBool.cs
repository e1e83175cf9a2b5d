/*
 * Wraps a single PlayerPrefs key as a bool stored as the int 1 or 0; any nonzero stored value
 * reads as true, and an unset key reads as the default.
 */
using UnityEngine;

public class PlayerPrefsBool
{
    private string _key;
    private bool _defaultValue;

    public PlayerPrefsBool(string key, bool defaultValue)
    {
        _key = key;
        _defaultValue = defaultValue;
    }

    public bool Value
    {

        get 
        {
            return PlayerPrefs.GetInt(_key, _defaultValue ? 1 : 0) != 0;

        }

        set
        {
            PlayerPrefs.SetInt(_key, value ? 1 : 0);
        }
    }

    public bool GetDefaultValue()
    {
        return _defaultValue;
    }
}
