/*
 * Keeps one global stack of back actions on a single BackButton object, which is found or created
 * on first push. Each Escape press runs only the newest action. Callers push a delegate when they
 * open and pop the same delegate when they close.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackButton : MonoBehaviour
{
	public delegate void OnBackFunc();
	private List<OnBackFunc> backStack = new List<OnBackFunc>();

	private static BackButton instance = null;
	private static BackButton Instance
	{
		get
		{
			if(instance == null)
			{
				instance = FindObjectOfType(typeof(BackButton)) as BackButton;
				if(instance == null)
				{
					GameObject go = new GameObject("BackButton");
					instance = go.AddComponent<BackButton>();

					// make it a don't destroy object
					DontDestroyOnLoad(instance);
				}
			}

			return instance;
		}
	}
	
	public static void PushBackAction(OnBackFunc func)
	{
		Instance.backStack.Add(func);
	}

	public static void PopBackAction(OnBackFunc func)
	{
		// This reads the field rather than Instance, so a pop never creates the object. Remove
		// drops only the first matching delegate.
		if(instance != null)
		{
			instance.backStack.Remove(func);
		}
	}


	private void Update()
	{
		if(UnityEngine.Input.GetKeyDown(KeyCode.Escape))
		{
			int stack = backStack.Count - 1;
			if(stack >= 0)
			{
				// The action stays on the stack after it runs, so it has to call PopBackAction
				// itself.
				backStack[stack]();
			}
		}
	}
}
