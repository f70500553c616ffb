/*
 * Drives the shopkeeper's sprite and speech bubble for ItansShoppe. Initialize stores the shop,
 * greets by profile progress and marks Itan as visited. SelectItem and TryToBuySelectedItem pick
 * text keys and pass them to StartTextSequence, which switches to animation 1, sets a talk timer
 * and replaces any running text coroutine. Tick counts the timer down with the frame's elapsed
 * time and returns to animation 0. A null coroutine handle means no sequence is running.
 */
using System.Collections.Generic;
using Coroutines;
using UnityEngine;
using System.Collections;

public class ItanItan : MonoBehaviour
{
	/// <summary>
	/// Seconds between bubbles in a multi-bubble sequence; no wait follows the last bubble.
	/// </summary>
	private const float _timeForEachBubble = 3.6f;
	
	[SerializeField] private PackedSprite _packedSprite;
	[SerializeField] private SpeechBubble _speechBubble;
	
	private ICoroutineID textSequenceCoroutine;
	private ItansShoppe shoppe;
	/// <summary>
	/// Seconds left in the talking animation; Tick goes back to the idle animation when it reaches
	/// zero.
	/// </summary>
	private float talkTime;
	
    private ItansShoppe.EItemSelected SelectedItem { get { return shoppe.SelectedItem; } }
	public bool IsTextSequenceSequencing { get { return textSequenceCoroutine != null; } }
	/// <summary>
	/// Prices are 200, 300 and 400 coins for fire, portal and ice; the raft needs the artifact
	/// instead of coins. Nothing is deducted here.
	/// </summary>
	public bool HasEnoughMoneyToBuySelectedItem 
	{
		get
		{
			switch (SelectedItem)
			{
			case ItansShoppe.EItemSelected.Fire:
				return (Services.Player.Coins >= 200); 
			case ItansShoppe.EItemSelected.Portal:
				return (Services.Player.Coins >= 300);
			case ItansShoppe.EItemSelected.Ice:
				return (Services.Player.Coins >= 400);
			case ItansShoppe.EItemSelected.Raft:
				return Profile.GotArtifact.Value;
			default:
				return false;
			}
		}
	}
	
    private Profile Profile { get { return Services.ProfileManager.ActiveProfile; } }

	public void Initialize(ItansShoppe shoppe)
	{
        this.shoppe = shoppe;
		_packedSprite.PlayAnim(0);
        _speechBubble.IsItan = true;
		
		if (Profile.GotArtifact.Value)
		{
			// The artifact greeting wins over the others; a first visit gets no greeting at all.
			StartTextSequence(new[]{"ItanSaysHiWithArtifact"});
		} 
		else if (Profile.VisitedItan.Value && Profile.AllWeaponsBought)
		{
			StartTextSequence(new[]{"ItanSaysHiWithAllItems"});
		} 
		else if (Profile.VisitedItan.Value)
		{
			StartTextSequence(new[]{"ItanSaysHiAgain"});
		}
        // Set after the checks so the very first visit still sees VisitedItan as false.
        Profile.VisitedItan = new Profile.Progress(true);
	}
	
	public void Cleanup()
	{
		if(_packedSprite != null)
		{
			_packedSprite.Delete();
			// Checked again because a destroyed Unity object compares equal to null, so Delete may
			// have left nothing to destroy.
			if(_packedSprite != null)
			{
				Destroy(_packedSprite.gameObject);
			}
		}
		
		textSequenceCoroutine.Stop();
		textSequenceCoroutine = null;
		_speechBubble.Deactivate(true, true);
	}
	
	public void Tick()
	{
		// E.g. talkTime 4 with 0.5 s per tick reaches zero on the eighth tick, which restores the
		// idle animation.
		if (talkTime > 0)
		{
			talkTime -= Core.Constants.Elapsed;
			if (talkTime <= 0)
			{
				_packedSprite.PlayAnim(0);
			}
		}
	}
	
	public void SelectItem(ItansShoppe.EItemSelected item)
	{
		switch (item)
		{
		case ItansShoppe.EItemSelected.None:
			Silence();
			break;
		case ItansShoppe.EItemSelected.Fire:
			StartTextSequence(new[]{"ItanTriesToSellTheSword0"});
			break;
		case ItansShoppe.EItemSelected.Portal:
			StartTextSequence(new[]{"ItanTriesToSellThePortalWand0"});
			break;
		case ItansShoppe.EItemSelected.Ice:
			StartTextSequence(new[]{"ItanTriesToSellTheIceWand0"});
			break;
		case ItansShoppe.EItemSelected.Raft:
			// For the raft this check means having the artifact, so the raft line varies with the
			// artifact.
			if (HasEnoughMoneyToBuySelectedItem)
			{
				StartTextSequence(new[]{"ItanTalksAboutTheRaftWithArtifact"});
			}
			else
			{
				StartTextSequence(new[]{"ItanTalksAboutTheRaft"});
			}
			break;
		}
	}
	
	/// <summary>
	/// Returns true only for an affordable, known item, after starting the matching sale line;
	/// otherwise it plays a refusal line and returns false.
	/// </summary>
	public bool TryToBuySelectedItem()
	{
		if (SelectedItem == ItansShoppe.EItemSelected.None)
		{
			return false;
		}
		else if (HasEnoughMoneyToBuySelectedItem)
		{
			switch(SelectedItem)
			{
			case ItansShoppe.EItemSelected.Fire:
				StartTextSequence(new[]{"ItanTriesToSellTheSword1"});
				break;
			case ItansShoppe.EItemSelected.Portal:
				StartTextSequence(new[]{"ItanTriesToSellThePortalWand1"});
				break;
			case ItansShoppe.EItemSelected.Ice:
				StartTextSequence(new[]{"ItanTriesToSellTheIceWand1"});
				break;
			case ItansShoppe.EItemSelected.Raft:
				StartTextSequence(new[]{"ItanTriesToSellTheRaft"});
				break;
			default:
				return false;
			}
			return true; 
		}
		else
		{
			if (SelectedItem == ItansShoppe.EItemSelected.Raft)
			{
				StartTextSequence(new[]{"ItanTriesToSellTheRaftWithoutArtifact0", "ItanTriesToSellTheRaftWithoutArtifact1"});
			}
			else
			{
				StartTextSequence(new[]{"ItanNotEnoughMoney"});
			}
			return false;
		}
	}
	
	private void StartTextSequence(string[] textVariables)
	{
		if (_packedSprite.CurAnimIndex != 1)
		{
			_packedSprite.PlayAnim(1);
		}
		// Talking lasts 4 s per key, e.g. two keys give 8 s, longer than the 3.6 s gap between
		// bubbles.
		talkTime = textVariables.Length * 4f;
		if (IsTextSequenceSequencing)
		{
			// A new sequence cuts off the current one so two coroutines never drive the same
			// bubble.
			textSequenceCoroutine.Stop();
			textSequenceCoroutine = null;
		}
		textSequenceCoroutine = Services.CoroutineManager.StartCoroutine(ShowTextSequence(textVariables));
	}

	/// <summary>
	/// Hides the bubble only when no sequence is running; the tiny talkTime lets the next Tick
	/// restore the idle animation.
	/// </summary>
	public void Silence()
	{
		if (textSequenceCoroutine == null)
		{
			_speechBubble.Deactivate(false, false);
			talkTime = .01f;
		}
	}
	
	IEnumerator ShowTextSequence(string[] textVariables)
	{
		int numBubbles = textVariables.Length;
		for (int i = 0; i < numBubbles; ++i)
		{
			// Deactivate lost text
			_speechBubble.Deactivate(false, false);
			// Two frames pass before polling Ended so the bubble can begin closing before the wait
			// starts.
			yield return null;
			yield return null;
			while(!_speechBubble.Ended)
			{
				yield return null;
			}
			
			// Play new text
			_speechBubble.Activate(textVariables[i], false);
            _speechBubble.SetTail(this.transform);
			if (i + 1 < numBubbles)
			{
				yield return Core.Utility.Coroutines.WaitForTime(_timeForEachBubble);
			}
		}
		// Clearing the handle marks the sequence finished while the last bubble stays on screen.
		textSequenceCoroutine = null;
        yield return null;
        yield return null;
	}
}
