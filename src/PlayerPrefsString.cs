/*
 * Wraps one PlayerPrefs string key: reads fall back to the constructor default when the key is
 * absent, and writes go straight to PlayerPrefs.
 */
using UnityEngine;

public class PlayerPrefsString {
	private string _key;
	private string _defaultValue;

	public PlayerPrefsString(string key, string defaultValue) {
		_key = key;
		_defaultValue = defaultValue;
	}

	public string Value {
		get { return PlayerPrefs.GetString(_key, _defaultValue); }
		set { PlayerPrefs.SetString(_key, value); }
	}

	public string GetDefaultValue() {
		return _defaultValue;
	}
}
