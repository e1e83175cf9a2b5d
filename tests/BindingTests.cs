using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BindingTests
{
    [Fact]
    public void BindingShowsStoredBoosterCountAfterAFrame()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        var root = new GameObject("Root");
        root.SetActive(false);
        Storage storage = root.AddComponent<Storage>();
        var counter = new GameObject("Cookies");
        counter.transform.SetParent(root.transform);
        Text text = counter.AddComponent<Text>();
        var updater = new BindingUpdateEvent();
        updater.AddListener(storage.GetCookies);
        Binding binding = counter.AddComponent<Binding>();
        typeof(Binding).GetField("updater", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(binding, updater);
        root.SetActive(true);
        Engine.Frame();
        Assert.Equal("3", text.text);
        storage.Cookie = 7;
        Engine.Frame();
        Assert.Equal("7", text.text);
    }
}
