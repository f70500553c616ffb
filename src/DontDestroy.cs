/*
 * Keeps its object alive across scene loads from the moment it wakes.
 */
using UnityEngine;

internal class DontDestroy : MonoBehaviour
{
	private void Awake()
	{
		Object.DontDestroyOnLoad(base.gameObject);
	}
}
