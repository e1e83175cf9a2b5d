// Stand-in for the social network's SDK (Facebook.Unity): no network. Init succeeds, a login is
// granted, and a feed post is printed and answered with a new post id.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    internal class Result : ILoginResult, IShareResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string PostId { get; set; }
    }

    public static class FB
    {
        private static int posts;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            // Init finishes at once and calls onInitComplete inside this call, while the real SDK
            // initializes asynchronously and calls back later.
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // Login is always granted at once, with no dialog, error or cancel, whatever
            // permissions are asked for.
            IsLoggedIn = true;
            Console.WriteLine("Logged in with: " + string.Join(", ", permissions ?? new string[0]));
            if (callback != null)
            {
                callback(new Result());
            }
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            posts++;
            Console.WriteLine("Feed post: " + linkCaption + " | " + linkDescription + " | " + link + " | " + picture);
            if (callback != null)
            {
                callback(new Result { PostId = "post-" + posts });
            }
        }
    }
}
