/*
 * Deactivates its object and all its children on every platform except Ouya, both in Awake and on
 * every OnEnable.
 */
using UnityEngine;

internal class DeactivateOnNonOuya : MonoBehaviour
{
	private void Awake()
	{
		if (!Platform.IsOuya)
		{
			base.gameObject.SetActiveRecursively(false);
		}
	}

	private void OnEnable()
	{
		if (!Platform.IsOuya)
		{
			base.gameObject.SetActiveRecursively(false);
		}
	}
}
