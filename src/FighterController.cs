/*
 * Drives one fighter's avatar through a round-based melee bout. It places the avatar at ring
 * positions, feeds animator parameters and triggers, and turns player input or AI decisions into
 * attack, defense and dodge requests to the simulation's Logic. Init must run first. It caches the
 * nav-point transforms and wires the animation-event delegate and the state-machine behaviours
 * back to this component. Per frame, UpdateCombatState reads the actions bitmask or runs the AI,
 * then updates the approach and strafe blends. Animation events close each exchange: the start
 * frame alerts the opponent, the hit frame calls OnBoxerHit, and OnCombatMode clears the
 * per-exchange flags for the next one.
 */
using UnityEngine;
using System;
using BoxingRules;
using ImpactSurface = ItemProperties.PropMaterial;

public class FighterController : MonoBehaviour, FighterAnimEventDelegate {
	
	private MeleeWeaponTrail weaponTrail;
	private ItemProperties weaponProps;
	private ItemProperties shieldProps;
	private GladiatorAvatar avatar;
	private GladiatorAudio fx;
	private FighterFootsteps footsteps;
	[System.Serializable]
	public class HitArea {
		public float y;
		public Vector3 offset;
		public HumanBodyBones bone;
	}
	
	public BoxingSimulation combatController;
	public Fighter fighterModel;
	public float pushForce;
	/// <summary>
	/// The other controller. Its flags, corner, target and model are read directly during
	/// decisions.
	/// </summary>
	public FighterController opponent;
	public GameObject target;
	public RuntimeAnimatorController animController;
	[NonSerialized]
	public Animator animator;
	[NonSerialized]
	public bool isAttacking;
	[NonSerialized]
	public bool isDefending;
	[NonSerialized]
	public bool stunned;
	/// <summary>
	/// Only OnCombatMode sets this true. Attacks, defenses, dodges, counters and RoundEnd clear it,
	/// so each fighter gets one action per exchange.
	/// </summary>
	[NonSerialized]
	public bool canDoAction;
	/// <summary>
	/// Set by CounterAttackInDefense. While it is set, OnAttackHitFrame ignores the hit frame.
	/// </summary>
	[NonSerialized]
	public bool counterAttack;
	[NonSerialized]
	public bool readyToFight;
	[NonSerialized]
	public bool knockout;
	/// <summary>
	/// Set by OnHit. It stops OnAttackStartFrame from starting a swing, and it makes OnCombatMode
	/// settle the defense.
	/// </summary>
	[NonSerialized]
	public bool wasHit;
	public HitArea[] HitAreas;
	/// <summary>
	/// True from this fighter's swing start until its hit frame. The opponent's human defense
	/// checks it, and OnHit plays a clash when a clean hit lands mid-swing.
	/// </summary>
	private bool attackStarted;
	public MovementScriptData data;
	public float hitTrailTime = 0.25f;
	
	private string[] warmupAnim = new string[]{"Warmup1","Warmup2","Warmup3"};
	private bool winner;
	private Transform cornerPos;
	private Transform centerPos;
	private Transform celebrationPos;
	private Transform ringEntrance;
	private Transform ringEntranceEnd;
	private int currentHp;

	/// <summary>
	/// Sets or clears the bits of m in actions. The properties below each own one bit: 0 attack, 1
	/// superAttack, 2 defense, 3 superDefense, 4 usedInstant, 5 missedDefense. Example: actions
	/// 0b0101, m = 1&lt;&lt;2, val false gives 0b0001.
	/// </summary>
	void SetIntMask(int m, bool val)
	{
		if(val)
			actions |= m;
		else
			actions &= ~m;

	}

	/// <summary>
	/// Input and status bitmask. RoundStart and RoundEnd zero it all at once, and UpdateAI writes
	/// bit 2, the defense bit, directly.
	/// </summary>
	int actions;

	public bool superAttack
	{
		set
		{
			SetIntMask(1 << 1, value);
		}
		get
		{
			return (actions & 1 << 1)!= 0;
		}
	}

	public bool attack
	{
		set
		{
			SetIntMask(1 << 0, value);
		}
		get
		{
			return (actions & 1<< 0) != 0;
		}
	}

	public bool superDefense
	{
		set
		{
			SetIntMask(1 << 3, value);
		}
		get
		{
			return (actions & 1 << 3) != 0;
		}
	}

	public bool defense
	{
		set
		{
			SetIntMask(1 << 2, value);
		}
		get
		{
			return (actions & 1 << 2) != 0;
		}
	}

	public bool usedInstant
	{
		set {
				SetIntMask(1 << 4, value);
			}
		get
		{
			return (actions & 1 << 4) != 0;
		}
	}

	public bool missedDefense
	{
		set
		{
			SetIntMask(1 << 5, value);
		}
		get
		{
			return (actions & 1 << 5) != 0;
		}
	}

	/// <summary>
	/// Remaining AI delay before the next attack; AI_Attack counts it down each frame.
	/// </summary>
	public float attackTime { get{ return waitForAttack; }}

	Transform[] navPoints;
	
	BoxingRules.AIParams aiParams
	{
		get { return fighterModel.aiParams; }
	}

	/// <summary>
	/// Result is on a 0–100 scale as AI_PrepareAttack reads it: 100 or more always gives an instant
	/// attack. Needs both fighters' models.
	/// </summary>
	public int GetInstantProb()
	{
		return aiParams.InstantProb(fighterModel.numAttacks, opponent.fighterModel.numAttacks);
	}
	
	public BoxingSimulation CombatController{
		get { return this.combatController;}
		set { combatController = value;}
	}

	public Fighter fighter { get { return this.fighterModel;}}

	public bool IsWinner { get{ return this.winner;} 
		set { winner = value;}}

	public int hp { get{ return currentHp; }}

	/// <summary>
	/// Reads the cached currentHp, so it lags the model until UpdateHitPoints runs. A missing model
	/// or a zero max returns 0 instead of dividing. Example: 30 of 120 gives 0.25.
	/// </summary>
	public float hpPercent {
		get {
			if(this.fighterModel != null && fighterModel.hp.max != 0)
				return (float)hp / (float)fighterModel.hp.max;
			return 0;
		}
	}

	public Transform koCameraTarget { get; private set;}


	/// <summary>
	/// False during any layer-0 transition, even one heading into Combat.
	/// </summary>
	public bool isCombatState()
	{
		if(animator.IsInTransition(0))
			return false;
		return animator.GetCurrentAnimatorStateInfo(0).IsName("Combat");
	}

	/// <summary>
	/// Input and AI run only while readyToFight is set and the round is neither completed nor ended
	/// by a knockout.
	/// </summary>
	public bool ReadyToCombat()
	{
		return readyToFight && !combatController.Logic.CheckRoundCompleted() && !combatController.Logic.ko;
	}

	/// <summary>
	/// Must precede every other call. The first five children of navPoints are read by index:
	/// corner, center, celebration, ring entrance and entrance end. Animator and avatar come from
	/// theTarget, while trail and audio come from this object. footsteps is created before
	/// ConfigureComponents uses it.
	/// </summary>
	public void Init(GameObject theTarget, Fighter data, Transform navPoints)
	{
		fighterModel = data;
		footsteps = new FighterFootsteps();
		cornerPos = navPoints.GetChild(0);
		centerPos = navPoints.GetChild(1);
		celebrationPos = navPoints.GetChild(2);
		ringEntrance = navPoints.GetChild(3);
		ringEntranceEnd = navPoints.GetChild(4);
		target = theTarget;
		animator = target.GetComponent<Animator>();
		weaponTrail = GetComponent<MeleeWeaponTrail>();
		koCameraTarget = animator.GetBoneTransform(HumanBodyBones.Head);

		avatar = target.GetComponent<GladiatorAvatar>();
		fx = GetComponent<GladiatorAudio>();
		if(data.IsMale)
			fx.SelectMaleSet();
		else
			fx.SelectFemaleSet();

		ConfigureComponents();
		UpdateHitPoints();
	}
	
	/// <summary>
	/// The controller is assigned before GetBehaviours, so the behaviours found belong to it; each
	/// gets a back reference. The trail starts off and follows the weapon. The weapon and the
	/// first-slot item supply the properties used for swing sounds and shield impacts.
	/// </summary>
	void ConfigureComponents()
	{
		animator.runtimeAnimatorController = animController;
		Fighter_SMBH[] behaviours = animator.GetBehaviours<Fighter_SMBH>();
		foreach(var b in behaviours)
			b.fighter = this;
		target.GetComponent<FighterAnimEvents>().eventDelegate = this;
		target.GetComponent<FighterCollider>().enabled = true;
		weaponTrail.Emit = false;
		GameObject weapon = avatar.GetItem(EquipmentClass.WEAPON);
		GameObject shield = avatar.GetItem(EquipmentClass.FIRST);
		weaponTrail.SetTarget(weapon);
		weaponProps = weapon.GetComponent<ItemProperties>();
		shieldProps = shield.GetComponent<ItemProperties>();
		avatar.EnableItemColliders(false);
		footsteps.Init(animator);
	}

	/// <summary>
	/// Teardown on destroy: unhooks the event delegate and the collider, and drops the controller.
	/// Unlike ResetTarget, it leaves the behaviours' back references and playback alone.
	/// </summary>
	void RemoveExtraComponents()
	{
		if(target != null)
		{
			var events = target.GetComponent<FighterAnimEvents>();
			events.eventDelegate = null;
			target.GetComponent<FighterCollider>().enabled = false;
		}
		if(animator != null)
		{
			animator.runtimeAnimatorController = null;
		}
	}

	/// <summary>
	/// Full detach. Behaviours are fetched and their back references cleared before the controller
	/// is removed, then playback stops.
	/// </summary>
	public void ResetTarget()
	{
		if(target != null)
		{
			var events = target.GetComponent<FighterAnimEvents>();
			events.eventDelegate = null;
			target.GetComponent<FighterCollider>().enabled = false;
		}
		if(animator != null)
		{
			var behaviours = animator.GetBehaviours<Fighter_SMBH>();
			foreach(var b in behaviours)
				b.fighter = null;
			animator.runtimeAnimatorController = null;
			animator.Stop();
		}
	}

	void OnDestroy()
	{
		RemoveExtraComponents();
	}
	
	/// <summary>
	/// The stored winner flag is exposed through IsWinner.
	/// </summary>
	public void InitForCelebration(bool hasWon)
	{
		target.transform.position = celebrationPos.position;
		target.transform.rotation = celebrationPos.rotation;
		avatar.EnableColliders(false);
		winner = hasWon;
		animator.SetTrigger("celebrationTrigger");
	}

	/// <summary>
	/// Resets placement, layer 1 and 2 weights and the action bitmask, then jumps straight to
	/// Combat. readyToFight stays false, so ReadyToCombat blocks decisions until it is set.
	/// </summary>
	public void RoundStart()
	{
		target.transform.position = centerPos.position;
		target.transform.rotation = centerPos.rotation;
		animator.SetBool("combat", true);
		animator.SetLayerWeight(1, 0);
		animator.SetLayerWeight(2, 0);
		actions = 0;
		readyToFight = false;
		wasHit = false;
		animator.Play("Combat");
		avatar.EnableColliders(true);
		UpdateHitPoints();
	}

	/// <summary>
	/// Clears the attack, dodge and hit triggers so one queued in the last exchange cannot fire in
	/// the corner. waitForAttack is zeroed along with every per-exchange flag.
	/// </summary>
	public void RoundEnd()
	{
		target.transform.position = cornerPos.position;
		target.transform.rotation = cornerPos.rotation;
		animator.Play("EndRound");
		animator.SetFloat("offset", UnityEngine.Random.Range(0f, 0.4f));
		animator.SetBool("combat", false);
		animator.SetLayerWeight(1, 0);
		animator.SetLayerWeight(2, 0);
		animator.ResetTrigger("attackTrigger");
		animator.ResetTrigger("dodgeTrigger");
		animator.ResetTrigger("hitTrigger");

		actions = 0;
		canDoAction = false;
		missedDefense = false;
		counterAttack = false;
		isAttacking = false;
		isDefending = false;
		readyToFight = false;
		wasHit = false;
		waitForAttack = 0f;
		UpdateHitPoints();
	}

	public void RingCenter()
	{
		target.transform.position = centerPos.position;
		target.transform.rotation = centerPos.rotation;
		animator.SetBool("combat", true);
	}

	public void EnterRing()
	{
		target.transform.position = ringEntrance.position;
		var dir = (ringEntranceEnd.position - ringEntrance.position).normalized;
		var rot = Quaternion.LookRotation(dir, Vector3.up);

		target.transform.rotation = rot;
		animator.Play("IntroWalk");
		animator.SetBool("combat", false);
	}

	public void Warmup()
	{
		target.transform.position = cornerPos.position;
		target.transform.rotation = cornerPos.rotation;
		animator.Play(RandomUtils.sample(warmupAnim, 0), 0);
		animator.SetBool("combat", false);
	}

	/// <summary>
	/// Goes to whichever corner is nearer this object's local position: its own if the opponent's
	/// is farther, otherwise the opponent's. Example: d 2 and op 5 picks its own corner; a tie
	/// picks the opponent's.
	/// </summary>
	public void RingCorner()
	{
		animator.SetBool("combat", false);
		float d = Vector3.Distance(cornerPos.localPosition, transform.localPosition);
		float op = Vector3.Distance(opponent.cornerPos.localPosition, transform.localPosition);;
		
		if(op > d)
		{
			target.transform.position = cornerPos.position;
			target.transform.rotation = cornerPos.rotation;
		}
		else
		{
			target.transform.position = opponent.cornerPos.position;
			target.transform.rotation = opponent.cornerPos.rotation;
		}
		animator.Play("Crunch");
		animator.SetBool("combat", false);
	}

	/// <summary>
	/// recoverTime is passed through the animator's timer parameter before the recover trigger
	/// fires.
	/// </summary>
	public void RecoverFromKnocked(float recoverTime)
	{
		UpdateHitPoints();
		knockout = false;
		animator.SetFloat("timer", recoverTime);
		animator.SetTrigger("recoverTrigger");
	}

	/// <summary>
	/// Snapshot of the model's hp. hp and hpPercent read only this copy, so every event that can
	/// change hp calls this.
	/// </summary>
	public void UpdateHitPoints()
	{
		if(fighterModel != null)
			currentHp = fighterModel.hp.current;
	}

	/// <summary>
	/// normalizedTime of a layer-0 state tagged attack, otherwise 0. It grows past 1 when the state
	/// loops or is held past its end.
	/// </summary>
	public float getAttackTime()
	{
		AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
		if(info.IsTag("attack"))
			return info.normalizedTime;
		return 0;
	}

	public void DoCombat()
	{
		animator.SetBool("combat", true);
		animator.Play("Combat");
		animator.SetBool("blocked", false);
		LooAtTarget();
	}

	/// <summary>
	/// Writes the attack id to both the animator's melee value and the model's attackData.
	/// OnAttackStartFrame later reads attackData to spot shield blows. counterAttack is cleared so
	/// the hit frame counts.
	/// </summary>
	public void DoAttack(AttackID attack)
	{
		animator.SetBool("combat", true);
		animator.SetTrigger("attackTrigger");
		animator.SetInteger("melee", (int)attack);
		animator.SetLayerWeight(1, 0);
		fighter.attackData.attackId = attack;
		isAttacking = true;
		canDoAction = false;
		counterAttack = false;
		fx.PlayAttackFx();
	}

	/// <summary>
	/// Sets blocked, which OnHit reads to choose hit_blocked, hit strength and particles.
	/// </summary>
	public void DoDefense(AttackDefenseInfo defenseInfo)
	{
		canDoAction = false;
		weaponTrail.Emit = false;
		isDefending = true;
		animator.SetBool("blocked", true);
		animator.SetTrigger("defendTrigger");
	}

	/// <summary>
	/// Dodge type, start delay and cycle offset come from dodgeInfo. blocked is cleared, so a hit
	/// during a dodge counts as unblocked.
	/// </summary>
	public void DoDodge(AttackDodgeInfo dodgeInfo)
	{
		canDoAction = false;
		isDefending = true;
		animator.SetBool("combat", true);
		animator.SetTrigger("dodgeTrigger");
		animator.SetInteger("dodge", (int)dodgeInfo.dodge);
		animator.SetFloat("timer", dodgeInfo.startDelay);
		animator.SetFloat("offset", dodgeInfo.cycleOffset);
		animator.SetBool("blocked", false);
		weaponTrail.Emit = false;
	}

	/// <summary>
	/// Picks the hit animation by priority: knockout, then koHit (held with an infinite timer),
	/// then any positive damage. For ordinary damage, super hits are half blocked at full strength.
	/// Blocked hits scale strength from 0.1 to 0.5 by damageRatio; unblocked ones scale from data's
	/// min to max. Example: blocked with ratio 0.5 gives 0.3. Zero damage only sets wasHit and
	/// clears isAttacking.
	/// </summary>
	public void OnHit(AttackID attackID, int damage, float damageRatio, bool knockout, bool koHit, bool super)
	{
		UpdateHitPoints();
		animator.SetBool("ko", knockout);
		if(knockout)
		{
			animator.SetInteger("hit", GladiatorAttackDefenseData.SelectKoHit(attackID));
			animator.SetFloat("hit_strength", 1);
			animator.SetFloat("hit_blocked", 0);
		}
		else if(koHit)
		{
			animator.SetInteger("hit", GladiatorAttackDefenseData.SelectStunnedHit(attackID));
			animator.SetFloat("timer", float.PositiveInfinity);
			animator.SetFloat("hit_strength", 1);
			animator.SetFloat("hit_blocked", 0);
		}
		else if(damage > 0)
		{
			animator.SetInteger("hit", GladiatorAttackDefenseData.SelectHit(attackID));
			animator.SetFloat("timer", 0);
			if(super)
			{
				animator.SetFloat("hit_blocked", 0.5f);
				animator.SetFloat("hit_strength", 1);
			}
			else if(animator.GetBool("blocked"))
			{
				animator.SetFloat("hit_blocked", 1);
				animator.SetFloat("hit_strength", Mathf.Lerp(0.1f, 0.5f, damageRatio));
			}
			else
			{
				animator.SetFloat("hit_blocked", 0);
				animator.SetFloat("hit_strength", Mathf.Lerp(data.minHitStrength, data.maxHitStrength, damageRatio));
			}

		}
		isAttacking = false;
		stunned = damage > 0;
		wasHit = true;
		if(damage > 0)
		{
			// Attack height picks the HitAreas index: 0 for low thrust, 1 for low swings, 2 for
			// mid thrust and shield blow, 3 for high. Any other id keeps 2.
			int area = 2;
			switch(attackID)
			{
				case AttackID.SWORD_SWING_HIGH_LEFT:
				case AttackID.SWORD_SWING_HIGH_RIGHT:
					area = 3;
					break;
				case AttackID.SWORD_THRUST_LOW:
					area = 0;
					break;
				case AttackID.SWORD_THRUST_MID:
					area = 2;
					break;
				case AttackID.SWORD_THRUST_HIGH:
					area = 3;
					break;
				case AttackID.SWORD_SWING_LOW_LEFT:
				case AttackID.SWORD_SWING_LOW_RIGHT:
					area = 1;
					break;
				case AttackID.SHIELD_BLOW:
					area = 2;
					break;
			}
			var h = HitAreas[area];
			var boneTransform = animator.GetBoneTransform(h.bone);
			var pos = boneTransform.TransformPoint(h.offset);
			ParticleEffects.Instance.EmitHitBlow(pos);
			animator.SetTrigger("hitTrigger");
			// A knockout emits blood twice, and an unguarded, super or koHit blow emits it once. A
			// guarded ordinary hit emits particle set 3 for metal shields and 4 otherwise, at the
			// shield.
			if(knockout)
			{
				ParticleEffects.Instance.EmitBlood(pos);
				ParticleEffects.Instance.EmitBlood(pos);
			}
			else if(!animator.GetBool("blocked") || super || koHit)
				ParticleEffects.Instance.EmitBlood(pos);
			else if(animator.GetBool("blocked"))
			{
				if(shieldProps.surface == ImpactSurface.Metal) // Metalic shield
					ParticleEffects.Instance.EmitParticles(3, avatar.GetItem(EquipmentClass.FIRST).transform.position);
				else // Wooden shield
					ParticleEffects.Instance.EmitParticles(4, avatar.GetItem(EquipmentClass.FIRST).transform.position);
			}
			if(knockout)
				fx.PlayKoHitFx();
			else 
				fx.PlayHitFx();

			// hit_blocked was just set in every branch above. Any blocked share, including 0.5 for
			// super hits, plays the shield impact; a clean hit that lands mid-swing plays a clash.
			if(animator.GetFloat("hit_blocked") > 0)
				fx.PlayImpact(shieldProps.surface);
			else if(attackStarted)
				fx.PlayClash();
		}
	}

	/// <summary>
	/// Swing start event. A live attack that no hit has interrupted lets the opponent react now,
	/// plays the swing sound and starts the trail, except for shield blows. Anything else stops the
	/// trail.
	/// </summary>
	public void OnAttackStartFrame()
	{
		if(isAttacking && !wasHit)
		{
			if(opponent != null)
			{
				opponent.OnOpponentAttack();
			}
			fx.PlaySwing(weaponProps.dimension);
			if(fighter.attackData.attackId != AttackID.SHIELD_BLOW)
			{
				weaponTrail.Emit = true;
				weaponTrail.emitTime = 0;
			}
			attackStarted = true;
		}
		else
		{
			weaponTrail.Emit = false;
			attackStarted = false;
		}
	}

	/// <summary>
	/// Counters and non-attacks ignore the event. OnBoxerHit resolves the blow before OnAfterAttack
	/// restores energy and clears the attack bits.
	/// </summary>
	public void OnAttackHitFrame()
	{
		if(!isAttacking || counterAttack)
			return;
		weaponTrail.emitTime = hitTrailTime;
		attackStarted = false;
		CombatController.OnBoxerHit(this, opponent);
		OnAfterAttack();
	}

	/// <summary>
	/// Called from the opponent's swing start. A human defends only if a defense bit is already
	/// held; the AI always goes through AI_Defense, which may roll a miss.
	/// </summary>
	public void OnOpponentAttack()
	{

		if(fighterModel.IsHuman)
		{
			if(IsDefensePressed)
				HumanDefense();
		}
		else
		{
			AI_Defense();
		}

	}


	public void OnMissedAttack()
	{
		animator.SetBool("blocked", false);
	}

	/// <summary>
	/// End-of-exchange reset. A pending defense is settled first, while wasHit and isDefending
	/// still hold. Then every per-exchange flag is cleared, actions are re-enabled and a new AI
	/// attack plan is requested.
	/// </summary>
	public void OnCombatMode()
	{
		animator.SetFloat("strife", 0);
		animator.SetFloat("forward", 0);
		animator.SetBool("blocked", false);
		if(wasHit || isDefending)
			OnAfterDefense();
		fighterModel.defense = BoxingRules.Strategy.None;
		fighterModel.attack = BoxingRules.Strategy.None;
		wasHit = false;
		attackStarted = false;
		isAttacking = false;
		isDefending = false;
		counterAttack = false;
		missedDefense = false;
		usedInstant = false;
		stunned = false;
		canDoAction = true;
		prepareForAttack = true;
		UpdateHitPoints();
	}

	/// <summary>
	/// True if either defense bit is set. For the AI, UpdateAI's hand-up roll sets bit 2, so this
	/// also drives its blocking pose.
	/// </summary>
	public bool IsDefensePressed { get { return ((actions & (1<<2 | 1<< 3)) != 0);  } }

	public bool IsAttackPressed{ get { return ((actions & (1 << 1 | 1<<0)) != 0); }}

	/// <summary>
	/// Decisions are gated by ReadyToCombat. The blocking pose, opponent distance, approach and
	/// strafe update on every call regardless.
	/// </summary>
	public void UpdateCombatState()
	{
		if(ReadyToCombat())
		{
			if(fighterModel.IsHuman)
				UpdateHumanAction();
			else
				UpdateAI();
		}
		animator.SetBool("blocking", IsDefensePressed);

		UpdateOpponentDistAndDir();
		DoApproach();
		DoStrafe();
	}

	public void OnAfterAttack()
	{
		if(combatController.Logic.tutorialMode)
			combatController.tutorial.ResetAttackAction(fighterModel);
		combatController.Logic.RestoreKo(fighterModel);
		combatController.Logic.RestoreEnergyInAttack(fighterModel);
		combatController.NotifyHpRestore(fighterModel, fighterModel.hpRestored);
		attack = false;
		isAttacking = false;
		superAttack = false;
		UpdateHitPoints();
	}

	/// <summary>
	/// KO and energy restore happen only when the logic computed this defense. defenseData is reset
	/// either way, so a later call does not repeat it.
	/// </summary>
	public void OnAfterDefense()
	{
		if(combatController.Logic.tutorialMode && fighterModel.defenseData.computed)
			combatController.tutorial.ResetDefenseAction(fighterModel);
		if(fighterModel.defenseData.computed)
		{
			combatController.Logic.RestoreKo(fighterModel);
			combatController.Logic.RestoreEnergyInDefense(fighterModel);
			combatController.NotifyHpRestore(fighterModel, fighterModel.hpRestored);
		}
		fighterModel.defenseData.Reset();
		UpdateHitPoints();
	}

	public void OnAfterRecovery()
	{
		combatController.Logic.HpRecoveryAfterKO(fighterModel);
		combatController.OnBoxerKORecovered(this);
		fighterModel.defenseData.Reset();
		UpdateHitPoints();
	}

	/// <summary>
	/// Example: engageDist 1.5 and engageRange 0.3 accept distances from 1.2 to 1.8.
	/// </summary>
	public bool IsEngageRange(float dist)
	{
		return Mathf.Abs(dist-data.engageDist) <= data.engageRange;
	}

	/// <summary>
	/// Maps the distance error to a forward value in -1..1, positive when farther than engageDist,
	/// damped over 0.25 s. Example: oppDist 2.1, engageDist 1.5, range 0.3 gives 2, clamped to 1.
	/// </summary>
	public void DoApproach()
	{
		float v = Mathf.Clamp((oppDist - data.engageDist) / data.engageRange,-1, 1);

		animator.SetFloat("forward", v, 0.25f, Time.deltaTime);
	}

	/// <summary>
	/// The sign of strifeTimer is the phase: positive counts down an active strafe, negative counts
	/// up a pause.
	/// </summary>
	float strifeValue;
	float strifeTimer;
	/// <summary>
	/// Alternates strafe and pause periods of data.strifeTimer seconds each. Each strafe picks left
	/// or right with equal chance at strifeBlend. Example with 2: strafe for 2 s, value 0 for 2 s,
	/// then a new direction. The first call starts a strafe at once.
	/// </summary>
	public void DoStrafe()
	{
		if(strifeTimer > 0)
		{
			strifeTimer -= Time.deltaTime;
			if(strifeTimer <= 0)
			{
				strifeTimer = -data.strifeTimer;
				strifeValue = 0;
			}

		}
		else
		{
			strifeTimer += Time.deltaTime;
			if(strifeTimer >= 0)
			{
				if(UnityEngine.Random.value < 0.5f)
					strifeValue = -data.strifeBlend;
				else
					strifeValue = data.strifeBlend;
				strifeTimer = data.strifeTimer;
			}
		}
		animator.SetFloat("strife", strifeValue, data.strifeDamp, Time.deltaTime);
	}

	/// <summary>
	/// Uses oppDir from the last UpdateOpponentDistAndDir, flattened. Under length 0.1 the current
	/// facing is kept, since LookRotation needs a non-zero direction.
	/// </summary>
	public void LooAtTarget()
	{
		var e = target.transform;
		Vector3 dir = oppDir;
		dir.y = 0;
		if(dir.sqrMagnitude > 0.01f)
		{
			var q = Quaternion.LookRotation(dir, Vector3.up);
			e.rotation = q;
		}
	}
	Vector3 oppDir;
	float oppDist;

	/// <summary>
	/// Compares the two avatars' local positions. Without a target it falls back to forward and
	/// distance 1.
	/// </summary>
	public void UpdateOpponentDistAndDir()
	{
		if(target == null)
		{
			oppDir = Vector3.forward;
			oppDist = 1;
			return;
		}
		oppDir = opponent.target.transform.localPosition - target.transform.localPosition;
		oppDist = oppDir.magnitude;
	}

	/// <summary>
	/// footsteps stays null until Init, so nothing runs before then.
	/// </summary>
	void Update()
	{
		if(footsteps != null)
			footsteps.Update(animator);
	}

	float handUpTimer;
	float waitForAttack;

	/// <summary>
	/// Each hand-up cooldown rolls whether to hold guard by writing the defense bit. Integer
	/// Random.Range(1, 100) yields 1–99, so a probability of 99 or more always raises it. An attack
	/// is planned once per exchange, then the AI waits for canDoAction and not stunned. The
	/// tutorial attacks only on request; other modes need an unstunned opponent.
	/// </summary>
	public void UpdateAI()
	{
		handUpTimer -= Time.deltaTime;
		if(handUpTimer <= 0)
		{
			if(UnityEngine.Random.Range(1, 100) <= aiParams.AI_HandUP_Prob)
				actions |= (1 << 2);
			else 
				actions &= ~(1 << 2);
			handUpTimer = UnityEngine.Random.Range(aiParams.AI_HandUP_CoolDownMin, aiParams.AI_HandUP_CoolDownMax);
		}

		if(prepareForAttack)
			AI_PrepareAttack();

		if(!canDoAction || stunned)
			return;

		if(combatController.Logic.bettingMode)
		{
			//Bets dont wait until opponent is being hit!
			if(!opponent.stunned)
				AI_Attack();
		}
		else if(combatController.Logic.tutorialMode && combatController.tutorial.enabled)
		{
			//Tutorial has own cpu attack logic.
			if(combatController.tutorial.aiAttack)
				AI_Attack();
		}
		else
		{
			if(!opponent.stunned)
				AI_Attack();
		}
	}

	/// <summary>
	/// Priority: block when the opponent is mid-swing and guard is held. Otherwise, with counters
	/// enabled, attack while the opponent attacks or just used an instant to counter. Otherwise
	/// attack an unstunned opponent.
	/// </summary>
	public void UpdateHumanAction()
	{
		if(!canDoAction || stunned)
			return;

		//Normal defense.
		if(opponent.attackStarted && IsDefensePressed)
			HumanDefense();

		// Counter attack
		else if(combatController.Logic.consts.USE_COUNTER_ATTACK)
		{
			if(IsAttackPressed && (opponent.isAttacking || opponent.usedInstant))
				CounterAttackInDefense();
			else if(!opponent.stunned && IsAttackPressed)
				HumanAttack();
		}
		//Just Attack
		else if(!opponent.stunned && IsAttackPressed)
			HumanAttack();
	}

	/// <summary>
	/// Sets waitForAttack. The tutorial outside betting uses its own time, or a one-attack sequence
	/// timed by MoveBoxers. Otherwise a won instant roll gives the instant time; a lost one starts
	/// a random-length sequence timed by MoveBoxers or continues with SequenceAttackTime. The flag
	/// is cleared so this runs once per exchange.
	/// </summary>
	void AI_PrepareAttack()
	{
		if(combatController.Logic.tutorialMode && !combatController.Logic.bettingMode)
		{
			usedInstant = false;
			if(combatController.tutorial.enabled)
			{
				//Tutorial timming
				waitForAttack  = combatController.tutorial.aiAttackTime;
			}
			else
			{
				fighterModel.attackInSequence = 1;
				waitForAttack = combatController.Logic.MoveBoxers(fighterModel, opponent.fighterModel);
			}
		}
		else
		{
			var instantProb = GetInstantProb();
			if(instantProb >= 100 || combatController.Logic.D100() < instantProb)
			{
				usedInstant = true;
				fighterModel.numInstantAttacks++;
				waitForAttack = aiParams.AI_InstantAttackTime;
			}
			else
			{
				usedInstant = false;
				if(fighterModel.attackInSequence == 0)
				{
					fighterModel.attackInSequence = combatController.Logic.Rng.Range(aiParams.AI_MIN_ATT_SEQ, aiParams.AI_MAX_ATT_SEQ);
					waitForAttack = combatController.Logic.MoveBoxers(fighterModel, opponent.fighterModel);
				}
				else
				{
					waitForAttack = combatController.Logic.SequenceAttackTime(fighterModel);
				}
			}
		}
		prepareForAttack = false;

	}


	/// <summary>
	/// Needs canDoAction. A missDefProb of 100 or more always misses, dropping guard so the hit
	/// lands unblocked. Otherwise both data blocks are reset and the logic picks and starts a
	/// defense. A dodge or a block is then played against the opponent's attack id.
	/// </summary>
	void AI_Defense()
	{
		if(canDoAction)
		{
			var missDefence = fighterModel.missDefProb;
			if(missDefence >= 100 || combatController.Logic.D100() <= missDefence)
			{
				missedDefense = true;
				defense = false;
				animator.SetBool("blocked", false);
			}
			else
			{
				defense = true;
				missedDefense = false;
				fighterModel.attackData.Reset();
				fighterModel.defenseData.Reset();
				combatController.Logic.SelectRandomAIDefense(fighterModel, opponent.fighterModel);
				combatController.Logic.StartNewDefense(fighterModel);
				if(fighterModel.defenseData.dodge.dodged)
					DoDodge(CombatController.attackData.ChooseDodge(opponent.fighterModel.attackData.attackId));
				else
					DoDefense(combatController.attackData.ChooseDefense(opponent.fighterModel.attackData.attackId));
			}
		}
	}

	/// <summary>
	/// Once the delay runs out, it counters a swinging opponent if counters are enabled. Otherwise
	/// it uses one sequence step, starts a logic-chosen attack and clears the tutorial's attack
	/// request so it fires once.
	/// </summary>
	void AI_Attack()
	{
		waitForAttack -= Time.deltaTime;
		if(waitForAttack > 0)
			return;
		if(combatController.Logic.consts.USE_COUNTER_ATTACK && opponent.isAttacking)
		{
			CounterAttackInDefense();
		}
		else
		{
			if(fighterModel.attackInSequence > 0)
				fighterModel.attackInSequence--;
			fighterModel.attackData.Reset();
			fighterModel.defenseData.Reset();

			combatController.Logic.SelectRandomAIAttack(fighterModel, opponent.fighterModel);
			combatController.Logic.StartNewAttack(fighterModel);
			combatController.tutorial.aiAttack = false;
			DoAttack(fighterModel.attackData.attackId);
		}
	}

	/// <summary>
	/// Plays the attack trigger with fixed melee value 4 and asks the logic for no attack.
	/// isAttacking is not set, so the swing start skips; counterAttack also makes the hit frame
	/// skip resolution.
	/// </summary>
	void CounterAttackInDefense()
	{
		this.fighterModel.attack = BoxingRules.Strategy.None;
		this.fighterModel.defense = BoxingRules.Strategy.None;
		this.fighterModel.attackData.Reset();
		this.fighterModel.defenseData.Reset();
		animator.SetTrigger("attackTrigger");
		animator.SetInteger("melee", 4);
		animator.SetBool("blocked", false);
		animator.SetLayerWeight(1, 0);
		waitForAttack = 0;
		counterAttack = true;
		canDoAction = false;
		LooAtTarget();
	}

	/// <summary>
	/// superAttack selects Strategy.Attack1, otherwise Attack2. DoAttack plays the id left in
	/// attackData after StartNewAttack.
	/// </summary>
	void HumanAttack()
	{
		if(superAttack)
			this.fighterModel.attack = BoxingRules.Strategy.Attack1;
		else		
			this.fighterModel.attack = BoxingRules.Strategy.Attack2;
		this.fighterModel.attackData.Reset();
		this.fighterModel.defenseData.Reset();
		combatController.Logic.StartNewAttack(this.fighterModel);
		if(combatController.Logic.tutorialMode && combatController.tutorial.enabled && this.attack)
			combatController.hud.GetStrategyBar().DisableButton(0);
		DoAttack(this.fighterModel.attackData.attackId);
	}

	/// <summary>
	/// superDefense selects Strategy.Defense1, otherwise Defense2. The logic's outcome decides
	/// between dodge and block.
	/// </summary>
	void HumanDefense()
	{
		if(canDoAction)
		{
			if(superDefense)
				this.fighterModel.defense = BoxingRules.Strategy.Defense1;
			else
				this.fighterModel.defense = BoxingRules.Strategy.Defense2;
			this.fighterModel.attackData.Reset();
			this.fighterModel.defenseData.Reset();
			combatController.Logic.StartNewDefense(fighterModel);
			if(this.fighterModel.defenseData.dodge.dodged)
				DoDodge(CombatController.attackData.ChooseDodge(opponent.fighterModel.attackData.attackId));
			else
				DoDefense(combatController.attackData.ChooseDefense(opponent.fighterModel.attackData.attackId));

		}
	}

	public Rect uiRect;
													  
	public FontStyle fontStyle;

	public GUIStyle style;

	/// <summary>
	/// Debug panel, skipped for a missing model or model index 1. The button flips
	/// forceMissAttackAI by XOR with true.
	/// </summary>
	void OnGUI()
	{
		bool tog = true;
		if(fighterModel == null || fighterModel.index == 1)
			return;
		using(new GUILayout.AreaScope(uiRect))
		{
			if(GUILayout.Button("Toogle ForceMissAI"))
			{
				combatController.Logic.forceMissAttackAI = combatController.Logic.forceMissAttackAI ^ tog;
			}
			GUILayout.BeginHorizontal();
			GUILayout.Label("<b>ATT1</b>", style);
			GUILayout.Label(fighterModel.att1Energy.current.ToString(), style);
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("<b>ATT2</b>", style);
			GUILayout.Label(fighterModel.att2Energy.current.ToString(), style);
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("<b>DEF1</b>", style);
			GUILayout.Label(fighterModel.def1Energy.current.ToString(), style);
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("<b>DEF2</b>", style);
			GUILayout.Label(fighterModel.def2Energy.current.ToString(), style);
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("<b>INSTANT</b>", style);
			GUILayout.Label(GetInstantProb().ToString(), style);
			if(usedInstant)
				GUILayout.Label("<b>USED</b>", style);
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label("<b>DEF %</b>", style);
			GUILayout.Label(fighterModel.missDefProb.ToString(), style);

			if(missedDefense)
				GUILayout.Label("<b>MISSED</b>", style);
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("<b>ATT SEQ</b>", style);
			GUILayout.Label(fighterModel.attackInSequence.ToString(), style);
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("<b>ATT TIME</b>", style);
			GUILayout.Label(attackTime.ToString("N3"), style);
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label("<b>SUPER %</b>", style);
			GUILayout.Label(superAttackProb.ToString(), style);
			GUILayout.EndHorizontal();
		}
	}
	/// <summary>
	/// Set by OnCombatMode and consumed by AI_PrepareAttack: one attack plan per exchange.
	/// </summary>
	bool prepareForAttack;

	/// <summary>
	/// 0 when there are no AI params; otherwise the params compute it from the model.
	/// </summary>
	public int superAttackProb
	{
		get {

			if(aiParams != null)
			{
				return aiParams.GetSuperAttackProb(fighterModel);
			}
			return 0;
		}
	}
}
