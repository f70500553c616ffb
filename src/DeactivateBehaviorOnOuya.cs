/*
 * Disables an inspector-chosen list of components when Platform.IsOuya is true or the current
 * platform is in _additionalPlatforms. The check runs in Awake and again on every OnEnable.
 */
using UnityEngine;

internal class DeactivateBehaviorOnOuya : MonoBehaviour
{
	[SerializeField]
	private Behaviour[] behaviors;

	[SerializeField]
	private Platform.Platforms[] _additionalPlatforms;

	/// <summary>
	/// A null or empty list gives false.
	/// </summary>
	private static bool IsPlatform(Platform.Platforms[] platforms)
	{
		if (platforms != null)
		{
			foreach (Platform.Platforms platform in platforms)
			{
				if (Platform.Current == platform)
				{
					return true;
				}
			}
		}
		return false;
	}

	private void Awake()
	{
		if (Platform.IsOuya || IsPlatform(_additionalPlatforms))
		{
			foreach (Behaviour behaviour in behaviors)
			{
				behaviour.enabled = false;
			}
		}
	}

	private void OnEnable()
	{
		if (Platform.IsOuya || IsPlatform(_additionalPlatforms))
		{
			foreach (Behaviour behaviour in behaviors)
			{
				behaviour.enabled = false;
			}
		}
	}
}
