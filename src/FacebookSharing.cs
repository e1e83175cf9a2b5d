/*
 * Sets up the Facebook SDK when the component wakes and lets callers post a feed share that quotes
 * the current score and level, logging the player in first when needed. Awake either starts
 * initialization or, if the SDK is already initialized, reports an app activation at once, while
 * InitCallback reports it after a successful init. Share goes straight to SharePost when logged
 * in; otherwise it requests read permissions, and AuthCallback continues to SharePost only if
 * login succeeded. ShareCallback just logs the outcome, and OnHideUnity pauses game time while the
 * SDK covers the game.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FacebookSharing : MonoBehaviour
{
    [SerializeField]
    private string applicationGooglePlay;

    [SerializeField]
    private string applicationITunes;

    [SerializeField]
    private string imageLink;

    private static FacebookSharing instance;

    /// <summary>
    /// Lazily finds the first FacebookSharing in the loaded scene and caches it; returns null when
    /// none exists.
    /// </summary>
    public static FacebookSharing Instance
    {
        get
        {
            if(instance == null)
            {
                instance = FindObjectOfType<FacebookSharing>();
            }
            return instance;
        }
    }

    void Awake()
    {
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity, null);
        }
        else
        {
            FB.ActivateApp();
        }
    }

    void InitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Time scale 0 freezes time-scaled updates while the SDK hides the game; showing it again
    /// forces the scale back to 1, discarding any other scale set before.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    public void Share()
    {
        if (FB.IsLoggedIn)
        {
            SharePost();
        }
        else
        {
            var perms = new List<string>() { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, AuthCallback);
        }
    }

    /// <summary>
    /// Success is judged by FB.IsLoggedIn rather than by the result, so errors are logged the same
    /// way as a cancelled login.
    /// </summary>
    void AuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            SharePost();
        }
        else
        {
            Debug.Log("User cancelled login");
        }
    }

    void SharePost()
    {
        Uri link = new Uri("http://games-site.example/blood-drop-pop.html");

        // Score and level are read from MainController at the moment of sharing, and imageLink
        // must be an absolute URI or the Uri constructor throws before the share starts.
        FB.FeedShare(
                toId: "",
                link: link,
                linkName: "",
                linkCaption: "Blood Drop Pop",
                linkDescription: "I just scored " + MainController.Instance.currentScore + " points on the " + MainController.Instance.currentLevel+" level. Can you score more than that?",
                picture: new Uri(imageLink),
                mediaSource: "",
                callback: ShareCallback
            );
    }

    private void ShareCallback(IShareResult result)
    {
        // A cancelled share takes this branch even when Error is empty, so the log line may show
        // no error text.
        if (result.Cancelled || !String.IsNullOrEmpty(result.Error))
        {
            Debug.Log("ShareLink Error: " + result.Error);
        }
        else if (!String.IsNullOrEmpty(result.PostId))
        {
            // Print post identifier of the shared content
            Debug.Log(result.PostId);
        }
        else
        {
            // Share succeeded without postID
            Debug.Log("ShareLink success!");
        }
    }
}
