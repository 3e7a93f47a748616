/*
 * Plays the intro animation that reveals every opponent of the current character's challenges
 * before play. If no challenges exist yet, it requests a load and waits on a one-shot
 * OnChallengesLoaded subscription. SetupPage flattens all matches into a list. SequenceCoro then
 * slides rows in one at a time and scrolls the container whenever the next row would fall below
 * the clip area. The spinner is pushed for the whole sequence and popped before
 * OnChallengeLoadingCompleted is sent upward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class ChallengeLoading : MonoBehaviour
{
	public Transform 	matches;
	public GameObject	rightAnchor;
	public float		yScrollTime;
	public float		afterLastMatch	= 2f;
	public float		tweenTime		= 0.5f;
	public float		delay			= 0.75f;
	public Vector3		yStartPos		= new Vector3(-600,162,0);

	/// <summary>
	/// Pairs an opponent with its match index inside its challenge, used for the row's match
	/// number.
	/// </summary>
	private class MatchData
	{
		public Character	boxer;
		public int			match;
		
		public MatchData(Character character, int index)
		{
			boxer = character;
			match = index;
		}
	}

	void RefreshContents()
	{
		Character character = CharacterManager.CurrentCharacter();
		ChallengeCategory category = ChallengeManager.Instance.GetContainerForCharacter(character);

		GetComponent<ChallengePageTitle>().SetTitle( category );
		
		IList<Challenge> challenges = ChallengeManager.Instance.GetChallengesArray(character);

		if(challenges.Count == 0)
		{
			ChallengeManager.Instance.LoadMatches(character, category);
			// The handler removes itself on its first call, so SetupPage runs once per load.
			ChallengeManager.Instance.OnChallengesLoaded += OnLoadCompleted;
			
			matches.gameObject.SetActive(false);
		}
		else
		{
			SetupPage();
		}
	}
	
	void OnLoadCompleted()
	{
		ChallengeManager.Instance.OnChallengesLoaded -= OnLoadCompleted;
		SetupPage();
	}

	void SetupPage()
	{
		ChallengeManager challengeManager	= ChallengeManager.Instance;
		IList<Challenge> challenges 		= challengeManager.GetChallengesArray(CharacterManager.CurrentCharacter());

		// We get the 20 matches then, for each one, we need the Character and the index
		List<MatchData> all_fights = new List<MatchData>(20);
		foreach(Challenge challenge in challenges)
		{
			for (int match = 0; match < challenge.NumMatches; match++)
			{
				all_fights.Add(new MatchData(challenge.GetMatch(match), match));
			}
		}

		StartCoroutine(SequenceCoro(all_fights));
	}

	Tweener CreateTween(Transform child, float startPosX, float startPosY)
	{
		Vector3 newPos 					= Vector3.zero; 
		newPos.y 						= startPosY;
		child.transform.localPosition 	= newPos;

		return child.DOLocalMoveX(-startPosX, tweenTime).SetEase(Ease.InQuad);
	}

	IEnumerator SequenceCoro(List<MatchData> all_fights) 
	{
		// Blocks user interaction while animating
		UIManager.Instance.Spinner.Push();

		matches.gameObject.SetActive(true);

		Vector3 startPos	= yStartPos;
		// The container starts offset by the right anchor's x position.
		startPos.x	        +=  rightAnchor.transform.localPosition.x;
		matches.localPosition = startPos;

		// Prepare children
		foreach(Transform t in matches)
		{
			t.localPosition = Vector3.zero;
		}
		
		float cellSize 		= matches.GetComponent<UIGrid>().cellHeight;
		Vector4 cr		= matches.GetComponentInParent<UIPanel>().clipRange;
		// clipRange.w is the clip height, so half of it below centre is the visible bottom.
		float bottomBound	= -cr.w / 2f;
		
		float localY 		= matches.localPosition.y;
		
		for(int i = 0; i < all_fights.Count; i++)
		{
			//------------------------------
			// is out of panel?
			if(i == 0)
				localY -= cellSize / 2f ;
			else
				localY -= cellSize;

			if(localY < bottomBound)
			{
				// Scrolls the container up one cell relative to its position and waits before
				// placing the row.
				Tweener tw	= matches.DOLocalMoveY(cellSize, yScrollTime);
				tw.SetRelative();

				while(tw.IsPlaying())
					yield return null;

				localY -= cellSize;
			}

			//------------------------------
			// animation
			Transform nextChild = matches.GetChild(i % matches.childCount);
			nextChild.GetComponent<ChallengeLoadingRow>().RefreshContents(all_fights[i].boxer, all_fights[i].match);
			
			Tweener tween	= CreateTween(nextChild, startPos.x, -cellSize * i);
			tween.Play();
			
			while(tween.IsPlaying())
				yield return null;
		}
			
		// Wait enough time for the user to read the name and alias of the last boxer
		yield return new WaitForSeconds(afterLastMatch);
		
		UIManager.Instance.Spinner.Pop();
		
		Continue();
	}

	void Continue()
	{
 	   	// RequireReceiver makes Unity log an error if no parent handles the message.
 	   	SendMessageUpwards( "OnChallengeLoadingCompleted", SendMessageOptions.RequireReceiver );
	}
}
