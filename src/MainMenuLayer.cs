/*
 * One screen of the main menu, holding the selectable items found among its children and a current
 * selection moved by stick, keys or gamepad buttons. The controller calls Begin when the layer is
 * shown, Tick each frame while no fade runs, FadeOut during a switch and End when the layer is
 * left. Begin and End push and pop the back action and keep the selection between visits.
 * Subclasses may override these virtual steps.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utility;
using Core;

public class MainMenuLayer : MonoBehaviour
{
	MainMenuSelectable[] layerObjects;
	
	[SerializeField] MainMenuSelectable currentSelectable;
	MainMenuSelectable oldSelectable;
	
	[SerializeField] Layer _layerType = Layer._NUM;
	public Layer LayerType { get { return _layerType; } }
	
	/// <summary>
	/// The values double as indices into the controller's layers array, and _NUM stands for no
	/// layer.
	/// </summary>
	public enum Layer
	{
		Start,
		Select,
		Options,
		Extras,
		Gallery,
		Cards,
		Times,
		_NUM
	}
	
	/// <summary>
	/// Picks, among active items lying in the pressed direction, the one with the smallest grid
	/// distance |dx| + |dy|. At (1,1) moving right, items at (3,1) and (2,5) give 2 and 5, so (3,1)
	/// is chosen. With no item in that direction, left and right call Decrease and Increase on the
	/// current item instead. Every move sets waitForNeutral.
	/// </summary>
	void MoveSelection(int dirX, int dirY)
	{
		int thisX = currentSelectable.X;
		int thisY = currentSelectable.Y;
		
		int minDis = 100000;
		
		MainMenuSelectable nextObj = null;
		
		foreach(MainMenuSelectable obj in activeObjects)
		{
			if(obj == currentSelectable)
			{
				continue;
			}
			
			int difX = obj.X - thisX;
			int difY = obj.Y - thisY;
			
			// When one of dirX and dirY is zero, only the other axis decides, so an item level
			// with the current one on that axis is skipped.
			if(dirX * difX > 0 || dirY * difY > 0)
			{
				int d = Mathf.Abs(difX) + Mathf.Abs(difY);
				if(d < minDis || nextObj == null)
				{
					minDis = d;
					nextObj = obj;
				}
			}
		}
		
		if(nextObj != null)
		{
			currentSelectable.Unselect();
			currentSelectable = nextObj;
			currentSelectable.Select();
			
			waitForNeutral = true;
			MenuSounds.Play(MenuSounds.BrowseSound, Camera.main);
		}
		else if(currentSelectable != null)
		{
			if(dirX > 0)
			{
				currentSelectable.Increase();
				waitForNeutral = true;
				MenuSounds.Play(MenuSounds.BrowseSound, Camera.main);
			}
			else if(dirX < 0)
			{
				currentSelectable.Decrease();
				waitForNeutral = true;
				MenuSounds.Play(MenuSounds.BrowseSound, Camera.main);
			}
		}
	}
	
	List<MainMenuSelectable> activeObjects = new List<MainMenuSelectable>();
	
	void Awake()
	{
		layerObjects = GetComponentsInChildren<MainMenuSelectable>();
	}

	void OnDestroy()
	{
		BackButton.PopBackAction(OnBack);
	}

	public virtual void Begin(MainMenuController controller)
	{		
		// Only items the controller does not disable are begun and ticked; the rest are hidden.
		// The selection saved by End on the previous visit is restored, so currentSelectable must
		// be set in the inspector for the first visit.
		activeObjects.Clear();
		foreach(MainMenuSelectable child in layerObjects)
		{
			if(!controller.CheckMenuSelectabeForDisable(child))
			{
				child.Begin();
				activeObjects.Add(child);
			}
			else
			{
				child.gameObject.SetActiveRecursively(false);
			}
		}
		
		if(oldSelectable != null)
		{
			currentSelectable = oldSelectable;
		}
		
		currentSelectable.Select();
		
		// Input is ignored for 0.1 s, so the press that opened the layer does not act on it.
		ignoreTime = 0.1f;
		
		
		BackButton.PushBackAction(OnBack);
	}
	
	bool waitForNeutral = false;
	float ignoreTime = 0.0f;
	
	public virtual void Tick()
	{
		// End sets currentSelectable to null, so Tick does nothing between End and the next Begin.
		if(currentSelectable == null)
		{
			return;
		}
		
		if(ignoreTime > 0)
		{
			ignoreTime -= Constants.Elapsed;
			return;
		}
		
		// After a move, no further move happens until both axes return to within 0.3 of centre, so
		// holding the stick does not repeat.
		if(waitForNeutral)
		{
			bool neutral;
			
			// On Ouya outside the editor, the joystick axes and buttons 8 to 11 are read instead
			// of the named axes.
			if(Platform.IsOuya && !Application.isEditor)
			{
				neutral = Mathf.Abs(UnityEngine.Input.GetAxisRaw("Joy1 Axis 1")) <= 0.3f &&
					Mathf.Abs(UnityEngine.Input.GetAxisRaw("Joy1 Axis 2")) <= 0.3f &&
					!UnityEngine.Input.GetKey(KeyCode.Joystick1Button8) &&
					!UnityEngine.Input.GetKey(KeyCode.Joystick1Button9) &&
					!UnityEngine.Input.GetKey(KeyCode.Joystick1Button10) &&
					!UnityEngine.Input.GetKey(KeyCode.Joystick1Button11);
			}
			else
			{
				neutral = Mathf.Abs(UnityEngine.Input.GetAxisRaw("Horizontal")) <= 0.3f &&
					Mathf.Abs(UnityEngine.Input.GetAxisRaw("Vertical")) <= 0.3f;
			}
			
			if(neutral)
			{
				waitForNeutral = false;
			}
		}
		else
		{
			int dirX = 0;
			int dirY = 0;
			
			// Only one direction is taken per tick, with horizontal checked before vertical.
			if(!Platform.IsOuya || Application.isEditor)
			{
				if(UnityEngine.Input.GetAxisRaw("Horizontal") < -0.3f)
				{
					dirX = -1;
				}
				else if(UnityEngine.Input.GetAxisRaw("Horizontal") > 0.3f)
				{
					dirX = 1;
				}
				else if(UnityEngine.Input.GetAxisRaw("Vertical") < -0.3f)
				{
					dirY = -1;
				}
				else if(UnityEngine.Input.GetAxisRaw("Vertical") > 0.3f)
				{
					dirY = 1;
				}
			}
			else
			{
				if(UnityEngine.Input.GetAxisRaw("Joy1 Axis 1") < -0.3f)
				{
					dirX = -1;
				}
				else if(UnityEngine.Input.GetAxisRaw("Joy1 Axis 1") > 0.3f)
				{
					dirX = 1;
				}
				else if(UnityEngine.Input.GetAxisRaw("Joy1 Axis 2") < -0.3f)
				{
					dirY = -1;
				}
				else if(UnityEngine.Input.GetAxisRaw("Joy1 Axis 2") > 0.3f)
				{
					dirY = 1;
				}
				else if(UnityEngine.Input.GetKey(KeyCode.Joystick1Button8))
				{
					dirY = 1;
				}
				else if(UnityEngine.Input.GetKey(KeyCode.Joystick1Button9))
				{
					dirY = -1;
				}
				else if(UnityEngine.Input.GetKey(KeyCode.Joystick1Button10))
				{
					dirX = -1;
				}
				else if(UnityEngine.Input.GetKey(KeyCode.Joystick1Button11))
				{
					dirX = 1;
				}
			}
			
			if(dirX != 0 || dirY != 0)
			{
				MoveSelection(dirX, dirY);
			}
		}
		
		if(UnityEngine.Input.GetButtonDown("MenuAccept") || UnityEngine.Input.GetButtonDown("Attack"))
		{
			currentSelectable.Function();
		}
		
		foreach(MainMenuSelectable obj in activeObjects)
		{
			obj.Tick();
		}
	}
	
	public virtual void FadeOut(float t, GameObject except)
	{
	}
	
	/// <summary>
	/// Pops itself first, then runs the first active item marked IsBack and plays the back sound.
	/// If no such item is active, the first one among all children runs, without the sound.
	/// </summary>
	void OnBack()
	{
		BackButton.PopBackAction(OnBack);
		
		foreach(MainMenuSelectable obj in activeObjects)
		{
			if(obj.IsBack)
			{
				obj.Function();
				MenuSounds.Play(MenuSounds.BackSound, Camera.main);
				return;
			}
		}

		foreach(MainMenuSelectable obj in layerObjects)
		{
			if(obj.IsBack)
			{
				obj.Function();
				return;
			}
		}
		
		// otherwise do nothing
	}
	
	/// <summary>
	/// Saves the selection for the next Begin and empties the active list, so nothing is ticked
	/// until Begin runs again.
	/// </summary>
	public virtual void End()
	{
		BackButton.PopBackAction(OnBack);
		
		foreach(MainMenuSelectable obj in activeObjects)
		{
			obj.End();
		}
		
		activeObjects.Clear();
	
		oldSelectable = currentSelectable;
		currentSelectable = null;
	}
}
