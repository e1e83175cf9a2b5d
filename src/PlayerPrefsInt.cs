/*
 * Wraps one PlayerPrefs int key: reads fall back to the constructor default when the key is
 * absent, and writes go straight to PlayerPrefs.
 */
using UnityEngine;

public class PlayerPrefsInt {
	private string _key;
	private int _defaultValue;

	public PlayerPrefsInt(string key, int defaultValue) {
		_key = key;
		_defaultValue = defaultValue;
	}

	public int Value {
		get { return PlayerPrefs.GetInt(_key, _defaultValue); }
		set { PlayerPrefs.SetInt(_key, value); }
	}

	public int GetDefaultValue() {
		return _defaultValue;
	}
}
