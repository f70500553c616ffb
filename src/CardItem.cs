/*
 * A card asset whose text properties are lookup keys made by appending a suffix to the asset name.
 * For example, an asset named "card1" gives "card1name", "card1desc" and "card1powr". Only the
 * picture name is stored as data.
 */
using UnityEngine;

public class CardItem : ScriptableObject
{
	[SerializeField]
	private string _cardPic;

	public string CardName
	{
		get
		{
			return base.name + "name";
		}
	}

	public string CardPic
	{
		get
		{
			return _cardPic;
		}
	}

	public string CardDesc
	{
		get
		{
			return base.name + "desc";
		}
	}

	public string CardPower
	{
		get
		{
			return base.name + "powr";
		}
	}

	public string CardType
	{
		get
		{
			return base.name + "type";
		}
	}

	public string CardLove
	{
		get
		{
			return base.name + "love";
		}
	}

	public string CardHate
	{
		get
		{
			return base.name + "hate";
		}
	}
}
