/*
 * Deactivates its object on Ouya or on any platform listed in _additionalPlatforms, in Awake and
 * on every OnEnable. A null or empty list adds no platforms.
 */
using UnityEngine;

internal class DeactivateOnOuya : MonoBehaviour
{
	[SerializeField]
	private Platform.Platforms[] _additionalPlatforms;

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
			base.gameObject.SetActive(false);
		}
	}

	private void OnEnable()
	{
		if (Platform.IsOuya || IsPlatform(_additionalPlatforms))
		{
			base.gameObject.SetActive(false);
		}
	}
}
