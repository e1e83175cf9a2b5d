/*
 * Turns the object steadily toward the latest touch position.
 */
using UnityEngine;

public class NinjaFollow : MonoBehaviour {
    [SerializeField] private float rotationSpeed = 0.5f;

    void Update () {
        // Vector2.Angle is unsigned, from 0 to 180 degrees measured from left. For example, a
        // touch straight above gives 90.
        float angle = Vector2.Angle(Vector2.left, LevelController.Instance.touchPosition - (Vector2)transform.position);
        transform.eulerAngles = new Vector3(0, 0, Mathf.MoveTowardsAngle(transform.eulerAngles.z, angle, rotationSpeed));
    }
}
