/*
 * Empty behaviour whose only effect is requiring a Camera on its object.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PlayerCamera : MonoBehaviour
{
}
