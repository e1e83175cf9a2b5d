/*
 * Shows a full-screen AdMob interstitial, either immediately or as soon as a pending load
 * finishes. Awake starts a load so an ad is usually ready before ShowAds is called. Closing an ad
 * triggers a fresh load, so one ad is kept preloaded. If ShowAds finds no loaded ad, it sets
 * needToShow and reloads. HandleOnAdLoaded then shows that ad once and clears the flag. Players
 * whose Storage.Instance.NoAds flag is set never see an ad.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using GoogleMobileAds.Api;


public class Advertising : MonoBehaviour
{
    [SerializeField] 
    private string admobAndroid;
    [SerializeField] 
    private string admobIPhone;

    private InterstitialAd interstitial;

    private bool needToShow = false;

    private static Advertising instance;
    /// <summary>
    /// Lazily looks up the scene's Advertising component on first access and caches it, so callers
    /// need no direct reference.
    /// </summary>
    public static Advertising Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<Advertising>();
            }
            return instance;
        }
    }

    void Awake()
    {
        Load();
    }

    public void Load()
    {
        // Only the iPhone player uses admobIPhone; every other platform, the editor included, uses
        // the Android ID.
        string interstitialID = Application.platform == RuntimePlatform.IPhonePlayer ? admobIPhone : admobAndroid;

        // Any earlier ad object is released before its field is replaced, which also drops the
        // handlers attached to it.
        if (interstitial != null)
            interstitial.Destroy();

        interstitial = new InterstitialAd(interstitialID);
        // Reloading on close keeps a fresh ad waiting for the next ShowAds call.
        interstitial.OnAdClosed += HandleOnAdClosed;
        interstitial.OnAdLoaded += HandleOnAdLoaded;

        AdRequest request = new AdRequest.Builder().Build();
        interstitial.LoadAd(request);
    }

    private void HandleOnAdClosed(object sender, EventArgs args)
    {
        Load();
    }

    /// <summary>
    /// Runs on every load; it shows the ad only when a ShowAds call arrived while nothing was
    /// loaded.
    /// </summary>
    private void HandleOnAdLoaded(object sender, EventArgs args)
    {
        if (needToShow == false)
            return;

        // The flag is cleared before showing, so the reload that follows the close does not pop up
        // another ad by itself.
        needToShow = false;
        interstitial.Show();
    }

    private static string GetAndroidAdMobID()
    {
        AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");

        // Get Secure instance to get an ID.
        AndroidJavaObject secureClass = new AndroidJavaObject("android.provider.Settings$Secure");

        string id = secureClass.CallStatic<string>("getString", contentResolver, "android_id");

        return Md5Sum(id).ToUpper();
    }

    private static string GetIOSAdMobID()
    {
        return String.Empty;
    }
    
    private static string Md5Sum(string strToEncrypt)
    {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);
        
        System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);
        
        string hashString = string.Empty;
        
        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }
        
        return hashString.PadLeft(32, '0');
    }

    public void ShowAds()
    {
        // With this flag set, the call does nothing and needToShow stays unchanged.
        if (Storage.Instance.NoAds)
            return;

        if (interstitial == null || !interstitial.IsLoaded())
        {
            needToShow = true;
            // Load discards any load still in flight and starts over.
            Load();
            return;
        }
        interstitial.Show();
    }

}
