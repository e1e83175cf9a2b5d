/*
 * Spins the object about z by rotationSpeed degrees on every physics step.
 */
using UnityEngine;

public class ImageRotation : MonoBehaviour {

	[SerializeField] private float rotationSpeed = 5f;
	
	void FixedUpdate ()
	{
		transform.Rotate(0f, 0f, rotationSpeed);
	}
}
