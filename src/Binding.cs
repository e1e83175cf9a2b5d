/*
 * Each frame, hands itself to the inspector-assigned event so listeners can push a string into
 * this GameObject's Text via SetValue.
 */
using UnityEngine;
using UnityEngine.UI;

public class Binding : MonoBehaviour
{
    [SerializeField] BindingUpdateEvent updater;

    protected Text text;

    private void Awake()
    {
        text = GetComponent<Text>();
    }

    private void Update()
    {
        if (updater != null)
        {
            updater.Invoke(this);
        }
    }

    public void SetValue(string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }
}
