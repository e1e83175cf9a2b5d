using UnityEngine.Events;

/// <summary>
/// Binding.updater: each frame it hands the Binding to the listeners set in the scene, such as
/// Storage.GetCookies.
/// </summary>
[System.Serializable]
public class BindingUpdateEvent : UnityEvent<Binding>
{
}
