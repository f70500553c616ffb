/*
 * Holds an inspector-filled array of cards and maps between an array position and its card. An
 * out-of-range index gives null, and a card not in the array gives -1.
 */
using UnityEngine;

public class CardHolder : MonoBehaviour
{
	[SerializeField]
	private CardItem[] _allCards;

	public int NumCards
	{
		get
		{
			return _allCards.Length;
		}
	}

	public CardItem GetCardForIndex(int index)
	{
		if (index >= 0 && index < _allCards.Length)
		{
			return _allCards[index];
		}
		return null;
	}

	public int GetIndexForCard(CardItem card)
	{
		for (int i = 0; i < _allCards.Length; i++)
		{
			if (_allCards[i] == card)
			{
				return i;
			}
		}
		return -1;
	}
}
