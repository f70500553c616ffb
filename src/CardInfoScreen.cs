/*
 * Shows a card's details and lets the player browse an optional list of cards. Activate shows the
 * screen and passes the card to ActivateCard, which fills the picture and texts, plays the browse
 * sound and pushes Deactivate onto the back-button stack. Deactivate pops it, hides the screen and
 * fires the stored done callback once. Update steps through the list on horizontal axis presses
 * and swipes, and closes the screen on a short tap or any of four buttons. GUI_Left and GUI_Right
 * do the same stepping from on-screen arrows.
 */
using System.Collections.Generic;
using Core.Utility;
using UnityEngine;

public class CardInfoScreen : MonoBehaviour
{
	public delegate void OnDoneFunc();

	[SerializeField]
	private PackedSprite _cardScreen;

	[SerializeField]
	private PackedSprite _cardPic;

	[SerializeField]
	private ConfigText _cardText;

	[SerializeField]
	private ConfigText _cardTitle;

	[SerializeField]
	private ConfigText _cardPower;

	[SerializeField]
	private ConfigText _cardType;

	[SerializeField]
	private ConfigText _cardLove;

	[SerializeField]
	private ConfigText _cardHate;

	[SerializeField]
	private ConfigText _cardNum;

	[SerializeField]
	private GameObject _arrowsRoot;

	private List<CardItem> allCards;

	private CardItem currentCard;

	private CardHolder cardHolder;

	/// <summary>
	/// Last sampled horizontal direction (-1, 0 or 1). A step happens only when this changes, so
	/// holding the stick moves one card, not one per frame.
	/// </summary>
	private int oldV;

	private OnDoneFunc onDone;

	private Camera cam;

	/// <summary>
	/// Set by the arrow handlers so the mouse release that ends an arrow click is not also read as
	/// a tap that closes the screen. Cleared at the end of Update on that release.
	/// </summary>
	private bool clickedGui;

	private Vector3 mouseDownPos;

	private float mouseDownTime;

	/// <summary>
	/// True from a press until its release or until the first swipe it triggers, so one drag steps
	/// at most one card.
	/// </summary>
	private bool hasMouse;

	public bool Active
	{
		get
		{
			return base.gameObject.active;
		}
	}

	private void OnDestroy()
	{
		BackButton.PopBackAction(Deactivate);
	}

	/// <summary>
	/// With fetch false the text goes to RealString instead of String. Only the card counter, which
	/// is built by concatenation, takes that path.
	/// </summary>
	private static void SetText(ConfigText text, string str, bool fetch = true)
	{
		if (fetch)
		{
			text.String = str;
		}
		else
		{
			text.RealString = str;
		}
	}

	public void Activate(CardHolder holder, CardItem forCard, List<CardItem> allCards = null, OnDoneFunc onDone = null)
	{
		hasMouse = false;
		this.allCards = allCards;
		this.onDone = onDone;
		cardHolder = holder;
		Misc.SetActiveRecursively(base.gameObject, true);
		_cardScreen.PlayAnim(0);
		if (_arrowsRoot != null)
		{
			// Arrows are shown only when there is more than one card to browse.
			Misc.SetActiveRecursively(_arrowsRoot, allCards != null && allCards.Count > 1);
		}
		ActivateCard(forCard);
	}

	private void ActivateCard(CardItem forCard)
	{
		_cardPic.PlayAnim(forCard.CardPic);
		SetText(_cardTitle, forCard.CardName);
		SetText(_cardText, forCard.CardDesc);
		SetText(_cardPower, forCard.CardPower);
		SetText(_cardType, forCard.CardType);
		SetText(_cardLove, forCard.CardLove);
		SetText(_cardHate, forCard.CardHate);
		int indexForCard = cardHolder.GetIndexForCard(forCard);
		// The counter uses the card's position in the holder, not in the browse list. The third of
		// 12 cards shows "3/12", and a card missing from the holder shows "0/12" because -1 + 1 is
		// 0.
		SetText(_cardNum, (indexForCard + 1) + "/" + cardHolder.NumCards, false);
		currentCard = forCard;
		PlaySound(MenuSounds.BrowseSound);
		BackButton.PushBackAction(Deactivate);
	}

	public void Deactivate()
	{
		BackButton.PopBackAction(Deactivate);
		Misc.SetActiveRecursively(base.gameObject, false);
		PlaySound(MenuSounds.BackSound);
		// The callback is cleared before it is invoked, so a second Deactivate does not fire it
		// again. A callback that reopens the screen with a new one is also not wiped.
		OnDoneFunc onDone = this.onDone;
		this.onDone = null;
		if (onDone != null)
		{
			onDone();
		}
	}

	private void PlaySound(AudioSource src)
	{
		// The camera is cached on first use: the main camera if there is one, otherwise the one on
		// the object named "Pass0 WorldCamera".
		if (cam == null)
		{
			if (Camera.main == null)
			{
				cam = GameObject.Find("Pass0 WorldCamera").camera;
			}
			else
			{
				cam = Camera.main;
			}
		}
		if (cam == null)
		{
			Debug.Log("Didn't play card menu sound.");
		}
		else
		{
			MenuSounds.Play(src, cam);
		}
	}

	/// <summary>
	/// Finds current by linear search and returns its neighbour in direction dir. With wrap on,
	/// stepping past either end jumps to the other end; with 5 cards, -1 from index 0 gives index
	/// 4. Returns null if current is not in the list, or if wrap is off at an end.
	/// </summary>
	private static CardItem GetNextCard(CardItem current, List<CardItem> allCards, int dir, bool wrap = true)
	{
		for (int i = 0; i < allCards.Count; i++)
		{
			if (allCards[i] == current)
			{
				int next = i + dir;
				if (next < 0 || next >= allCards.Count)
				{
					if (!wrap)
					{
						return null;
					}
					next = ((next < 0) ? (allCards.Count - 1) : 0);
				}
				return allCards[next];
			}
		}
		return null;
	}

	private void GUI_Left()
	{
		CardItem nextCard = GetNextCard(currentCard, allCards, -1);
		if (nextCard != null)
		{
			ActivateCard(nextCard);
		}
		clickedGui = true;
	}

	private void GUI_Right()
	{
		CardItem nextCard = GetNextCard(currentCard, allCards, 1);
		if (nextCard != null)
		{
			ActivateCard(nextCard);
		}
		clickedGui = true;
	}

	private void Update()
	{
		if (allCards != null)
		{
			// Scaling by 1.1 before truncating means only deflections of about 0.91 or more count.
			// For example, 0.95 becomes 1.045, which truncates to 1, while 0.9 becomes 0.99, which
			// truncates to 0.
			int tilt = (int)(UnityEngine.Input.GetAxisRaw("Horizontal") * 1.1f);
			if (tilt != oldV)
			{
				oldV = tilt;
				if (tilt < 0)
				{
					CardItem nextCard = GetNextCard(currentCard, allCards, -1);
					if (nextCard != null)
					{
						ActivateCard(nextCard);
					}
				}
				else if (tilt > 0)
				{
					CardItem nextCard = GetNextCard(currentCard, allCards, 1);
					if (nextCard != null)
					{
						ActivateCard(nextCard);
					}
				}
			}
		}
		if (UnityEngine.Input.GetMouseButtonDown(0))
		{
			mouseDownPos = UnityEngine.Input.mousePosition;
			mouseDownTime = Time.realtimeSinceStartup;
			hasMouse = true;
		}
		else if (UnityEngine.Input.GetMouseButtonUp(0) && !clickedGui)
		{
			hasMouse = false;
			// A tap must move less than 1/144 of the screen height (5 pixels on a 720-pixel
			// screen) and last under 0.25 seconds.
			float tapTolerance = 0.0069444445f * Screen.height;
			if (Vector3.Distance(UnityEngine.Input.mousePosition, mouseDownPos) < tapTolerance && Time.realtimeSinceStartup - mouseDownTime < 0.25f)
			{
				Deactivate();
				return;
			}
		}
		else if (UnityEngine.Input.GetMouseButton(0) && hasMouse && allCards != null)
		{
			Vector3 drag = UnityEngine.Input.mousePosition - mouseDownPos;
			// 2025 is 45 squared, so a drag must pass 45 pixels before it counts as a swipe.
			if (drag.sqrMagnitude > 2025f)
			{
				drag = drag.normalized;
				// On the unit drag vector, an x of magnitude above 0.75 means within about 41
				// degrees of horizontal. Dragging left shows the next card and dragging right the
				// previous one.
				if (drag.x < -0.75f)
				{
					CardItem nextCard = GetNextCard(currentCard, allCards, 1);
					if (nextCard != null)
					{
						ActivateCard(nextCard);
					}
				}
				else if (drag.x > 0.75f)
				{
					CardItem nextCard = GetNextCard(currentCard, allCards, -1);
					if (nextCard != null)
					{
						ActivateCard(nextCard);
					}
				}
				// Cleared even when the drag was not horizontal enough, so a mostly vertical drag
				// uses up the gesture.
				hasMouse = false;
			}
		}
		if (UnityEngine.Input.GetButtonDown("MenuAccept") || UnityEngine.Input.GetButtonDown("MenuBack") || UnityEngine.Input.GetButtonDown("Attack") || UnityEngine.Input.GetButtonDown("IceWand"))
		{
			Deactivate();
		}
		// Runs after the tap check above, so the release that ends an arrow click is skipped
		// exactly once.
		if (clickedGui && UnityEngine.Input.GetMouseButtonUp(0))
		{
			clickedGui = false;
		}
	}
}
