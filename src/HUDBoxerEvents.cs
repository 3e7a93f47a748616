/*
 * Shows floating combat text on an NGUI HUD for attacks, defenses, dodges, KOs and healing.
 * Handlers queue labels through the SpawnEvent overloads, drawing label objects from a pool, and
 * then CreateGroup stacks the queued labels and starts a DOTween move-and-fade for each. A
 * finished tween deactivates its label and returns it to the pool, and an event whose skin is off
 * queues nothing.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class HUDBoxerEvents : MonoBehaviour
{
	public HUDEventSkin skin;
	
	/// <summary>
	/// Labels spawned since the last CreateGroup; it is emptied after each layout pass.
	/// </summary>
	List<Text> textsQueue;
	
	public GameObject popupPrefab;
	public Transform  texts;
	
	/// <summary>
	/// Reusable label objects, seeded from the children of texts in Start and refilled by finished
	/// tweens.
	/// </summary>
	Queue<GameObject> objectPool = new Queue<GameObject>(32);

    List<string> sequences;
    public Transform leftGroup;
    public Transform rightGroup;
	
	public float lw = 0.3f; 

	void Awake()
	{
		textsQueue = new List<Text>(5);
	}
	
	void Start()
	{
		foreach(Transform t in texts)
		{
			objectPool.Enqueue(t.gameObject);
		}
		
		// Enables tween recycling with safe mode off, and reserves room for 100 tweeners and 30
		// sequences, one sequence being used per popup.
		DOTween.Init(true, false);
		DOTween.SetTweensCapacity(100, 30);
	}
	
	static string GetDamageClassText(int damageClass)
	{
		string s;
		// Classes 0 to 4 map to damage levels 1 to 5; any other value shows level 3.
		switch(damageClass)
		{
		case 0: s = TextManager.GetText("HUD_DamageLevel_1"); break;
		case 1: s = TextManager.GetText("HUD_DamageLevel_2"); break;
		case 2: s = TextManager.GetText("HUD_DamageLevel_3"); break;
		case 3: s = TextManager.GetText("HUD_DamageLevel_4"); break;
		case 4: s = TextManager.GetText("HUD_DamageLevel_5"); break;
		default: s = TextManager.GetText("HUD_DamageLevel_3"); break;
		}
		return s;
	}
	
	public void OnBoxerAttack(Fighter fighter, AttackData attackData, int damage, int damageClass)
	{
		// Attack feedback appears only when the fighter with index 0 attacks, and all of it is
		// anchored to the right group.
		if(fighter.index != 0)
			return;

		// damage only shown for enemy
		HUDEventSkin.FeedbackSkin fs = skin.GetSkin(HUDEventSkin.Events.Damage);
		SpawnEvent(rightGroup, -damage, fs.useSign, false, fs);

		// When the attack carries a super bonus, the move text is scaled by skin.criticalMul and a
		// super-attack label is queued before it.
		float critical = 1.0f;
		if(attackData.superAttack.bonus > 0)
        {
            critical = skin.criticalMul;
			SpawnEvent(rightGroup, skin.GetSkin(HUDEventSkin.Events.SuperAttack));
        }
		
		
		string moveName = TextManager.GetText("HUD_Attack_" + attackData.punchClass);

		string phraseOrder = TextManager.GetText("HUD_PhraseOrder");
		string strengthWord = GetDamageClassText(damageClass);
		
		// The localized phrase-order text is used as a format pattern, receiving the strength word
		// as argument 0 and the move name as argument 1.
		SpawnEvent(rightGroup, string.Format(phraseOrder, strengthWord, moveName), skin.GetSkin(HUDEventSkin.Events.AttackMovement), critical);
		
		CreateGroup();
    }
	
	public void OnBoxerDefense(Fighter fighter, DefenseData defenseData, int damage, int damageClass)
	{
		// Defense feedback is anchored to the left group and, like attacks, shown only for fighter
		// index 0.
		if(fighter.index != 0)
			return;

        
			HUDEventSkin.FeedbackSkin fs = skin.GetSkin(HUDEventSkin.Events.Damage);
			float critical = 1.0f;
			SpawnEvent(leftGroup, -damage, fs.useSign, false, fs);
		
		// A null or empty defense type shows a miss label; that branch does not call CreateGroup,
		// so the queued damage and miss labels wait for the next handler that lays out a group.
		if(string.IsNullOrEmpty(defenseData.type))
			SpawnEvent(leftGroup, skin.GetSkin(HUDEventSkin.Events.MissDefense));
		else
		{
			if(defenseData.superDefense.bonus > 0)
				SpawnEvent(leftGroup, skin.GetSkin(HUDEventSkin.Events.SuperDefense));
			
			string moveName = TextManager.GetText("HUD_Defense_" + defenseData.type);
			
			string phraseOrder = TextManager.GetText("HUD_PhraseOrder");
			string strengthWord = GetDamageClassText(damageClass);
			
			SpawnEvent(leftGroup, string.Format(phraseOrder, strengthWord, moveName), skin.GetSkin(HUDEventSkin.Events.DefenseMovement), critical);
			
			CreateGroup();
		}
	}
	
	public void OnMissedDefense(Fighter fighter)
	{
		if(fighter.index != 0)
			return;
		
		HUDEventSkin.FeedbackSkin fs = skin.GetSkin(HUDEventSkin.Events.MissDefense);
		SpawnEvent(leftGroup, fs);
		CreateGroup();
	}
	
	public void OnDodge(Fighter fighter)
	{
		// Dodge, miss, damage-bar and healing events place index 0 on the left and any other
		// fighter on the right.
		Transform t = fighter.index == 0 ? leftGroup : rightGroup;
		SpawnEvent(t, skin.GetSkin(HUDEventSkin.Events.Dodge));
		
		CreateGroup();
	}
	
	public void OnMissed(Fighter fighter)
	{
		Transform t = fighter.index == 0 ? leftGroup : rightGroup;
		SpawnEvent(t, skin.GetSkin(HUDEventSkin.Events.Miss));
		CreateGroup();
	}

	public void OnBoxerAttDamage(Fighter fighter, int damage, int superAttack, int eff)
	{
		CreateGroup();
	}

    public void OnCriticalHit()
    {
		// Critical, KO and recovery labels anchor to this object's own transform instead of a side
		// group.
		SpawnEvent(transform, skin.GetSkin(HUDEventSkin.Events.CriticalHit));
		CreateGroup();
    }

    public void OnBoxerKO()
    {
		
		SpawnEvent(transform, skin.GetSkin(HUDEventSkin.Events.KO));
		CreateGroup();
    }

    public void OnBoxerRecovery(Fighter fighter, int hpRestored)
    {
		SpawnEvent(transform, skin.GetSkin(HUDEventSkin.Events.KORecovery));
		CreateGroup();
		if(hpRestored > 0)
			RestoreHpEvent(fighter, hpRestored);

	}

	public void EnergyBarDamage(Fighter fighter, int damage)
	{
		//show damage type
		
		Transform t = fighter.index == 0 ? leftGroup : rightGroup;
		HUDEventSkin.FeedbackSkin fs = skin.GetSkin(HUDEventSkin.Events.Damage2);
		SpawnEvent(t, -damage, fs.useSign, false, fs);
		CreateGroup();
	}

	public void OnUseItem(UseItemEvent ev)
	{
		Transform t = ev.fighter.index == 0 ? leftGroup : rightGroup;
		HUDEventSkin.FeedbackSkin fs = skin.GetSkin(HUDEventSkin.Events.ItemHpRecovery);
		SpawnEvent(t, fs);
		SpawnEvent(t, ev.energyRestored, fs.useSign, true, fs);
		CreateGroup();
	}

	public void OnRestoreHp(Fighter fighter, int restored)
	{
		if(restored > 0)
			RestoreHpEvent(fighter, restored);
	}
	
	public void OnRestoreEndRound(RestoreEvent ev)
	{
		if(ev.hitPoints > 0)
		{
			Transform t = ev.fighter.index == 0 ? leftGroup : rightGroup;
			HUDEventSkin.FeedbackSkin fs = skin.GetSkin(HUDEventSkin.Events.EndRoundRecoverHp);
			
			SpawnEvent(t, fs);
			SpawnEvent(t, ev.hitPoints, fs.useSign, false, fs);
			CreateGroup();
		}
	}

	void RestoreHpEvent(Fighter fighter, int hp)
	{
		Transform t = fighter.index == 0 ? leftGroup : rightGroup;
		HUDEventSkin.FeedbackSkin fs = skin.GetSkin(HUDEventSkin.Events.RecoverHp);
		
		SpawnEvent(t, fs);
		SpawnEvent(t, hp, fs.useSign, false, fs);
		CreateGroup();
	}
	
	/// <summary>
	/// When the pool is empty a new label is created as a child of this object from popupPrefab; a
	/// pooled label is set active according to activate.
	/// </summary>
	GameObject GetObject(bool activate = true)
	{
		if(objectPool.Count == 0)
		{
			return NGUITools.AddChild(gameObject, popupPrefab);
		}
		else
		{
			GameObject t = objectPool.Dequeue();
			t.SetActive(activate);
			
			return t;
		}
	}
	
	void SpawnEvent(Transform anchor, HUDEventSkin.FeedbackSkin fs, float sizeMul = 1.0f)
	{
		if(fs.off)
			return;
			
		string text = TextManager.GetText(fs.text);
		SpawnEvent(anchor, text, fs, sizeMul);
	}
	
	void SpawnEvent(Transform anchor, string eventText, HUDEventSkin.FeedbackSkin fs, float sizeMul = 1.0f)
	{
		if(fs.off)
			return;
		
		GameObject t = GetObject();
		SetText(t, eventText, fs.color, fs.fontSize, sizeMul);
		
		Text txt = new Text { anchor = anchor, label = t, sk = fs };
		textsQueue.Add(txt);       
	}
	
	void SpawnEvent(Transform anchor, int value, bool useSign, bool percent, HUDEventSkin.FeedbackSkin fs, float sizeMul = 1.0f)
	{
		if(fs.off)
			return;
		
		// With useSign, 12 prints as +12 and -12 as -12; without it both print as 12.
		string f = useSign ? value.ToString("+#;-#") : Mathf.Abs(value).ToString();
		if(percent)
			f += "%";
		
		SpawnEvent(anchor, f, fs, sizeMul);
		
	}
	
	void SetText(GameObject go, string txt, Color color, float size, float sizeMul)
	{
		UILabel label = go.GetComponent<UILabel>();
		
		// Setting the color on reuse also replaces the zero alpha that the previous fade left on
		// the label.
		label.text = txt;
		label.MakePixelPerfect();
		label.color = color;
		
		float s = sizeMul * size;
		label.transform.localScale = new Vector3(s, s, 1);
	}
	
	void SetupTween(UILabel l, float startPos, float endPos, 
	                float xPos,
	                float moveDelay, float moveTime, float fadeDelay, float fadeTime)
	{
		Vector3 p = l.transform.localPosition;
		p.Set(xPos, startPos, 0.0f);
		l.transform.localPosition = p;
		var moveTween = l.transform.DOLocalMove(new Vector3(xPos, endPos, 0.0f), moveTime);
		var fadeTween = DOTween.ToAlpha(()=> l.color , x=> l.color = x, 0.0f, fadeTime);
		
		moveTween.SetEase(Ease.Linear);
		fadeTween.SetEase(Ease.Linear);
		
		Sequence sequence = DOTween.Sequence();
		
		sequence.AppendInterval(moveDelay);
		sequence.Append(moveTween);
		sequence.AppendInterval(fadeDelay);
		sequence.Append(fadeTween);
		
		// Returning the label to the pool on completion is what makes it available to GetObject
		// again.
		sequence.OnComplete(delegate() { 
			l.gameObject.SetActive(false);
			objectPool.Enqueue(l.gameObject);                                                                                                     
		});
		
		sequence.Play();
	}
	
	void CreateGroup()
	{
		// Create Group
		float offset = 0.0f;
		// Every label takes its base height from rightGroup, left-group labels included, and the
		// skin's start and end offsets are scaled by the NGUI aspect correction.
		float aspectCorrection = UIRoot.aspectCorrection.y;
		float d = rightGroup.localPosition.y;
		
		foreach(Text t in textsQueue)
		{
			UILabel l = t.label.GetComponent<UILabel>();
			
			// Half the label's scaled height, subtracted before and, times lw, after each label so
			// labels stack downward; e.g. two labels 40 high at scale 1 with lw 0.3 sit 20 and 46
			// below the base.
			float yOffset = (l.relativeSize.y * l.cachedTransform.localScale.y) * 0.5f;
			
			float start = d + t.sk.startPos * aspectCorrection;
			float end = d + t.sk.endPos * aspectCorrection;
			
			float x = t.anchor.localPosition.x;
			
			if(x > 0)
				x -= t.sk.xPos;
			else
				x += t.sk.xPos;
				
			offset -= yOffset;
			
			start += offset;
			end += offset;
			
			SetupTween(l, start, end, x, 
			           t.sk.moveDelay, t.sk.moveTime, t.sk.fadeDelay, t.sk.fadeTime);
			
			offset -= yOffset * lw;
		}
		
		textsQueue.Clear();
	}
	
	struct Text
	{
		public HUDEventSkin.FeedbackSkin sk;
		public GameObject label;
		public Transform anchor;
	}
}
