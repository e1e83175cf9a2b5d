/*
 * Holds sprites, backgrounds and monetization settings set in the inspector, and shares the last
 * started instance through the static THIS field.
 */
using UnityEngine;

public class LevelEditorBase : MonoBehaviour {

public static LevelEditorBase THIS;

public Sprite[] sprites;
public Sprite[] backgrounds;

public bool enableInApps;
public bool enableUnityAds;
public bool enableGoogleMobileAds;
public bool enableChartboostAds;
public string[] InAppIDs;
public int rewardedGems;
public string admobUIDAndroid;
public string admobUIDIOS;

void Start () {
	THIS = this;
}
}
