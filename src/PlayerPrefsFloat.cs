/*
 * Wraps one PlayerPrefs float key: reads fall back to the constructor default when the key is
 * absent, and writes go straight to PlayerPrefs.
 */
using UnityEngine;

public class PlayerPrefsFloat {
	private string _key;
	private float _defaultValue;

	public PlayerPrefsFloat(string key, float defaultValue) {
		_key = key;
		_defaultValue = defaultValue;
	}

	public float Value {
		get { return PlayerPrefs.GetFloat(_key, _defaultValue); }
		set { PlayerPrefs.SetFloat(_key, value); }
	}

	public float GetDefaultValue() {
		return _defaultValue;
	}
}
