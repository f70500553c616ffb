/*
 * Holds the inspector-edited list of steps a cutscene plays in order; each step gives which side
 * and whether the back character is focused, a line of text and four sprite animation names.
 */
using UnityEngine;

public class CutsceneSteps : MonoBehaviour
{

	[SerializeField]
	private Step[] _steps;
	
	public Step[] Steps
	{
		get
		{
			return _steps;
		}
	}
	
	[System.Serializable]
	public class Step
	{
		
		public bool LeftFocused;
		
		public bool RightFocused;
		
		public bool BackCharacterFocused;
		
		public string Text = string.Empty;
		
		public string LeftAnimation = string.Empty;
		
		public string LeftBackAnimation = string.Empty;
		
		public string RightAnimation = string.Empty;
		
		public string RightBackAnimation = string.Empty;
		
	}
}
