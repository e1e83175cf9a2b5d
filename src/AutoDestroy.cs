/*
 * Destroys its GameObject a fixed number of seconds after it is enabled.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour {

	[SerializeField] private float duration = 3f;
	
	void OnEnable ()
	{
		Invoke("Destroy", duration);
	}
	
	void Destroy()
	{
		Destroy(this.gameObject);
	}
}
