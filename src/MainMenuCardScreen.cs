/*
 * Shows a card viewer from the main menu. Activate sorts the given indices in place, looks up
 * their cards and opens the real card screen on the first card, which must exist; Deactivate is
 * its close callback.
 */
using UnityEngine;
using Core.Utility;

public class MainMenuCardScreen : MonoBehaviour
{
	public delegate void OnDoneFunc();

	[SerializeField]
	private CardInfoScreen _realCardScreen;
	[SerializeField]
	private CardHolder _holder;

	private OnDoneFunc onDone;

	public void Activate(System.Collections.Generic.List<int> cardIndices, OnDoneFunc onDone = null)
	{
		this.onDone = onDone;

		var cards = new System.Collections.Generic.List<CardItem>();
		cardIndices.Sort();
		foreach (var idx in cardIndices)
		{
			cards.Add(_holder.GetCardForIndex(idx));
		}

		Misc.SetActiveRecursively(gameObject, true);
		_realCardScreen.Activate(_holder, cards[0], cards, Deactivate);
	}

	public void Deactivate()
	{
		MenuSounds.Play(MenuSounds.ProgressSound, Camera.main);
		Misc.SetActiveRecursively(gameObject, false);
		// onDone is cleared before it is invoked, so each callback runs at most once.
		var done = onDone;
		onDone = null;
		if (done != null)
			done();
	}
}
