/*
 * Shows a full-screen picture gallery that the main menu opens with Activate and that hands
 * control back through the onDone callback when Deactivate runs. Activate builds the picture list
 * and the arrow materials once, letterboxes the camera and registers a back action. Update then
 * steps between pictures by horizontal axis, arrow buttons or mouse swipe, fades the arrows after
 * each change, and closes the gallery on a quick tap or a menu button. Deactivate restores the
 * camera, pops the back action and calls onDone once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Utility;

public class MainMenuGalleryScreen : MonoBehaviour
{
	public delegate void OnDoneFunc();
	
	[SerializeField] GalleryViewer _viewer;
	
	[SerializeField] float _arrowTime = 3.0f;
	[SerializeField] GameObject _arrowRoot;
	
	[SerializeField] GalleryHolder _holder;
	
	List<Material> arrowMats = new List<Material>();
	
	[SerializeField] AnimationCurve _arrowFade;
	
	List<GalleryItem> allPics;
	GalleryItem currentPic;
	
	OnDoneFunc onDone;
	
	int oldV;
	float changeTimer;
	
	Vector3 mouseDownPos;
	float mouseDownTime;
	bool hasMouse;
	bool clickedGui;
	
	/// <summary>
	/// Finds current in allPics and returns the neighbour dir steps away; with wrap, stepping past
	/// either end jumps to the other end. With three pictures, going from index 0 with dir -1 gives
	/// nextIndex -1, which becomes 2. Returns null if current is not in the list, or at an end when
	/// wrap is false.
	/// </summary>
	static GalleryItem GetNextPic(GalleryItem current, List<GalleryItem> allPics, int dir, bool wrap = true)
	{
		for(int i = 0; i < allPics.Count; i++)
		{
			if(allPics[i] == current)
			{
				int nextIndex = i + dir;
				
				if(nextIndex < 0 || nextIndex >= allPics.Count)
				{
					if(!wrap)
					{
						return null;
					}
					
					if(nextIndex < 0)
					{
						nextIndex = allPics.Count - 1;
					}
					else
					{
						nextIndex = 0;
					}
				}
				
				return allPics[nextIndex];
			}
		}
		
		return null;
	}
	
	void ShowPic(GalleryItem pic)
	{
		currentPic = pic;
		_viewer.ShowPicture(pic);
		// Resetting changeTimer and turning the arrow root back on restarts the arrow fade in
		// Update.
		changeTimer = 0.0f;
		
		Misc.SetActiveRecursively(_arrowRoot, true);
	}
	
	public void Activate(OnDoneFunc onDone)
	{
		this.onDone = onDone;
		
		Misc.SetActiveRecursively(gameObject, true);
		
		// renderer.material gives each renderer its own material instance. These are collected
		// once so Update can change their alpha and OnDestroy can destroy them.
		if(arrowMats.Count == 0)
		{
			MeshRenderer[] renderers = _arrowRoot.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer renderer in renderers)
			{
				Material mat = renderer.material;
				arrowMats.Add(mat);
			}
		}
		
		// Built once, skipping empty slots. The first Activate needs at least one picture, since
		// currentPic defaults to allPics[0].
		if(allPics == null)
		{
			allPics = new List<GalleryItem> ();
			for(int i = 0; i < _holder.NumPictures; i++)
			{
				GalleryItem item = _holder.GetPictureForIndex(i);
				
				if(item != null)
				{
					allPics.Add(item);
				}
			}
		}
		
		if(currentPic == null)
		{
			currentPic = allPics[0];
		}
		
		ShowPic(currentPic);
		
		// Force the selection box to fit within the 16:9
		{
			float currAspect = 1.7777778f;
			
			float actualAspect = (float)Screen.width / (float)Screen.height;
			
			// On a 4:3 screen, actualAspect is 1.333 and s = 1 - 1.333 / 1.778 = 0.25, so the
			// camera rect starts at y 0.125 with a height of 0.75.
			float s = 1.0f - (actualAspect / currAspect);
			
			Camera.main.rect = new Rect(0, s * 0.5f, 1, 1 - s);
		}
		
		BackButton.PushBackAction(OnBack);
	}
	
	public void Deactivate()
	{
		_viewer.Cleanup();
		
		Misc.SetActiveRecursively(gameObject, false);
		
		// onDone is cleared before it is called, so a second Deactivate does not call it again.
		OnDoneFunc done = onDone;
		onDone = null;
		
		if(done != null)
		{
			done();
		}
		
		Camera.main.rect = new Rect(0, 0, 1, 1);
		
		BackButton.PopBackAction(OnBack);
	}
	
	void MoveToNext(int dir)
	{
		GalleryItem nextPic = GetNextPic(currentPic, allPics, dir, true);
		if(nextPic != null)
		{
			MenuSounds.Play(MenuSounds.BrowseSound, Camera.main);
			ShowPic(nextPic);
		}
	}
	
	void GUI_Left()
	{
		MoveToNext(-1);
		// clickedGui marks that this mouse press hit an arrow button, so its release is not read
		// as a tap that closes the gallery.
		clickedGui = true;
	}
	
	void GUI_Right()
	{
		MoveToNext(1);
		clickedGui = true;
	}
	
	void Update()
	{
		if(allPics != null)
		{
			// Scaling by 1.1 and then truncating counts only deflections of about 0.91 or more:
			// 0.95 gives 1, while 0.9 gives 0. Comparing with oldV moves one picture per push
			// rather than one per frame.
			int v = (int)(UnityEngine.Input.GetAxisRaw("Horizontal") * 1.1f);
			
			if(v != oldV)
			{
				oldV = v;
				
				if(v != 0)
				{
					GalleryItem nextPic = GetNextPic(currentPic, allPics,
						v < 0 ? -1 : 1, true);
					if(nextPic != null)
					{
						MenuSounds.Play(MenuSounds.BrowseSound, Camera.main);
						ShowPic(nextPic);
					}
				}
			}
		}
		
		if(changeTimer < _arrowTime)
		{
			changeTimer += Time.deltaTime;
			
			// The arrows' alpha follows _arrowFade over _arrowTime seconds after each picture
			// change, then stays at its last value.
			float mu = Mathf.Min(1.0f, changeTimer / _arrowTime);
			float fade = _arrowFade.Evaluate(mu);
			
			foreach(Material mat in arrowMats)
			{
				Color c = mat.color;
				c.a = fade;
				mat.color = c;
			}
		}
		
		if(UnityEngine.Input.GetMouseButtonDown(0))
		{
			mouseDownPos = UnityEngine.Input.mousePosition;
			mouseDownTime = Time.realtimeSinceStartup;
			hasMouse = true;
		}
		else if(UnityEngine.Input.GetMouseButtonUp(0) && !clickedGui)
		{
			hasMouse = false;
			
			// A release counts as a tap that closes the gallery when the pointer moved less than
			// 1/144 of the screen height (7.5 pixels at 1080) and the press lasted under 0.25 s.
			float maxMove = (1.0f / 144.0f) * Screen.height;
			
			if(Vector3.Distance(UnityEngine.Input.mousePosition, mouseDownPos) < maxMove &&
				Time.realtimeSinceStartup - mouseDownTime < 0.25f)
			{
				MenuSounds.Play(MenuSounds.ProgressSound, Camera.main);
				Deactivate();
				return;
			}
		}
		else if(UnityEngine.Input.GetMouseButton(0) && hasMouse && allPics != null)
		{
			Vector3 diff = UnityEngine.Input.mousePosition - mouseDownPos;
			
			// A drag longer than 45 pixels that is mostly horizontal, with normalized x beyond
			// 0.75, counts as a swipe; dragging left shows the next picture. hasMouse is then
			// cleared, so one press gives at most one swipe.
			if(diff.sqrMagnitude > 45 * 45)
			{
				diff = diff.normalized;
				
				if(Mathf.Abs(diff.x) > 0.75f)
				{
					MoveToNext(diff.x < 0 ? 1 : -1);
				}
				
				hasMouse = false;
			}
		}

		// Cleared only after the release checks above have run, so those checks skip the release
		// of a GUI click.
		if(clickedGui && UnityEngine.Input.GetMouseButtonUp(0))
		{
			clickedGui = false;
		}
		
		if(UnityEngine.Input.GetButtonDown("MenuAccept") || UnityEngine.Input.GetButtonDown("MenuBack") ||
				UnityEngine.Input.GetButtonDown("Attack") || UnityEngine.Input.GetButtonDown("IceWand"))
		{			
			MenuSounds.Play(MenuSounds.ProgressSound, Camera.main);
			Deactivate();
		}
	}
	
	void OnBack()
	{
		MenuSounds.Play(MenuSounds.ProgressSound, Camera.main);
		Deactivate();
	}
	
	void OnDestroy()
	{
		// Pops the back action and destroys the per-renderer material instances made in Activate.
		BackButton.PopBackAction(OnBack);

		foreach(Material mat in arrowMats)
		{
			Destroy(mat);
		}
		
		arrowMats.Clear();
	}
}
