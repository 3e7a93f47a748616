// Stand-in for the Unity engine: the Animator plays the controller asset it is given (states, transitions, behaviours, clip events; no posing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		static readonly List<Animator> s_Playing = new List<Animator>();

		Dictionary<int, float> mParams;
		Dictionary<HumanBodyBones, Transform> mBones;
		string mState = "";
		float mStateStart;
		RuntimeAnimatorController mController;
		Slot[] mSlots;
		Dictionary<object, StateMachineBehaviour[]> mBehaviours;

		// A layer's place: the state it plays, for how long, and the state Play asked for.
		class Slot
		{
			public RuntimeAnimatorController.State state, pending;
			public float time;
		}

		// Setting another controller gives this animator its own copies of the controller's behaviours and fresh
		// parameters; each layer enters its default state at the next update.
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return mController; }
			set
			{
				if (value == mController) return;
				mController = value;
				mParams = null;
				mSlots = null;
				mBehaviours = new Dictionary<object, StateMachineBehaviour[]>();
				s_Playing.Remove(this);
				if (value == null || value.layers == null) return;
				mSlots = new Slot[value.layers.Length];
				foreach (RuntimeAnimatorController.Layer layer in value.layers)
				{
					foreach (RuntimeAnimatorController.State state in layer.states)
						mBehaviours[state] = Array.ConvertAll(state.behaviours ?? new StateMachineBehaviour[0], b => Instantiate(b));
					foreach (RuntimeAnimatorController.Machine machine in layer.machines ?? new RuntimeAnimatorController.Machine[0])
						mBehaviours[machine.name] = Array.ConvertAll(machine.behaviours ?? new StateMachineBehaviour[0], b => Instantiate(b));
				}
				for (int i = 0; i < mSlots.Length; i++) mSlots[i] = new Slot();
				s_Playing.Add(this);
			}
		}

		/// <summary>
		/// Always zero: there is no root motion here, whereas Unity reports the avatar's velocity
		/// from it.
		/// </summary>
		public Vector3 velocity { get { return Vector3.zero; } }

		/// <summary>
		/// FNV-1a over the string's UTF-16 chars; results need not equal Unity's hashes, so compare
		/// only hashes made by this method.
		/// </summary>
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name)
				h = (h ^ c) * 16777619;
			return (int)h;
		}

		Dictionary<int, float> Params { get { return mParams ?? (mParams = new Dictionary<int, float>()); } }

		/// <summary>
		/// Every parameter is one float keyed by hash, and any name is accepted; reading one never
		/// set gives zero, where Unity warns that the parameter does not exist.
		/// </summary>
		float Get(int id)
		{
			float v;
			return Params.TryGetValue(id, out v) ? v : 0f;
		}

		public float GetFloat(string name) { return Get(StringToHash(name)); }
		public float GetFloat(int id) { return Get(id); }
		public bool GetBool(string name) { return Get(StringToHash(name)) != 0f; }
		public int GetInteger(string name) { return (int)Get(StringToHash(name)); }
		public void SetFloat(string name, float value) { Params[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { Params[id] = value; }

		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			float current = GetFloat(name);
			SetFloat(name, dampTime > 0f ? Mathf.Lerp(current, value, deltaTime / dampTime) : value);
		}

		public void SetBool(string name, bool value) { Params[StringToHash(name)] = value ? 1f : 0f; }
		public void SetInteger(string name, int value) { Params[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { Params[id] = value; }
		public void SetTrigger(string name) { SetBool(name, true); }
		public void ResetTrigger(string name) { SetBool(name, false); }
		/// <summary>
		/// Ignored: every layer steps at full weight, whereas Unity blends layers by weight.
		/// </summary>
		public void SetLayerWeight(int layerIndex, float weight) { }

		public void Play(string stateName) { Play(stateName, -1); }

		public void Play(string stateName, int layer)
		{
			mState = stateName ?? "";
			mStateStart = Time.time;
			if (mSlots == null) return;
			for (int i = layer < 0 ? 0 : layer; i < (layer < 0 ? mSlots.Length : Math.Min(layer + 1, mSlots.Length)); i++)
			{
				RuntimeAnimatorController.State state = Find(i, stateName);
				if (state == null) continue;
				// A state already playing goes on; another is entered at the next update.
				mSlots[i].pending = state == mSlots[i].state ? null : state;
				return;
			}
			Debug.LogWarning("Animator.GotoState: State could not be found (" + stateName + ")");
		}

		public void Stop() { }
		/// <summary>
		/// Always false: transitions here switch states within one frame, where Unity blends over
		/// the transition's duration.
		/// </summary>
		public bool IsInTransition(int layerIndex) { return false; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (mSlots == null || layerIndex >= mSlots.Length)
				return new AnimatorStateInfo(mState, null, Time.time - mStateStart);
			Slot slot = mSlots[layerIndex];
			return Info(slot.state ?? Find(layerIndex, mController.layers[layerIndex].defaultState), slot.time);
		}

		public T[] GetBehaviours<T>() where T : StateMachineBehaviour
		{
			var found = new List<T>();
			if (mBehaviours != null)
				foreach (StateMachineBehaviour[] list in mBehaviours.Values)
					foreach (StateMachineBehaviour b in list)
						if (b is T) found.Add((T)b);
			return found.ToArray();
		}

		RuntimeAnimatorController.State Find(int layer, string name)
		{
			return Array.Find(mController.layers[layer].states, s => s.name == name);
		}

		static AnimatorStateInfo Info(RuntimeAnimatorController.State state, float time)
		{
			return new AnimatorStateInfo(state.name, state.tag, state.length > 0f ? time / state.length : 0f);
		}

		// Called by the player loop after Update and before LateUpdate: each playing animator advances its layers.
		internal static void UpdateAll()
		{
			foreach (Animator a in s_Playing.ToArray())
			{
				if (a.m_Destroyed) s_Playing.Remove(a);
				else if (a.isActiveAndEnabled)
					for (int i = 0; a.mSlots != null && i < a.mSlots.Length; i++) a.Step(i);
			}
		}

		internal static void Reset() { s_Playing.Clear(); }

		// One layer's frame: a state asked for (or the default) is entered; else the clip's time advances, its events
		// are sent, and the first transition whose conditions hold (any state's first) is taken, or the state updates.
		void Step(int layer)
		{
			RuntimeAnimatorController controller = mController;
			RuntimeAnimatorController.Layer data = controller.layers[layer];
			Slot slot = mSlots[layer];
			if (slot.pending != null || slot.state == null)
			{
				RuntimeAnimatorController.State next = slot.pending ?? Find(layer, data.defaultState);
				slot.pending = null;
				Enter(layer, next);
				return;
			}
			RuntimeAnimatorController.State state = slot.state;
			float from = slot.time;
			slot.time += Time.deltaTime * (string.IsNullOrEmpty(state.speedParameter) ? 1f : GetFloat(state.speedParameter));
			SendEvents(state, from, slot.time);
			if (mController != controller || slot.pending != null || slot.state != state) return;
			RuntimeAnimatorController.Transition taken = Take(data.anyState, slot) ?? Take(state.transitions, slot);
			if (taken != null)
				Enter(layer, Find(layer, taken.destination));
			else
				Call(state, b => b.OnStateUpdate(this, Info(state, slot.time), layer));
		}

		void SendEvents(RuntimeAnimatorController.State state, float from, float to)
		{
			if (state.events == null || state.length <= 0f) return;
			int last = state.loop ? (int)(to / state.length) : 0;
			for (int cycle = state.loop ? (int)(from / state.length) : 0; cycle <= last; cycle++)
				foreach (RuntimeAnimatorController.Event ev in state.events)
				{
					float at = cycle * state.length + ev.time;
					if (at >= from && at < to && !Messages.SendToObject(gameObject, ev.function, null))
						Debug.LogError("'" + name + "' AnimationEvent '" + ev.function + "' has no receiver!");
				}
		}

		RuntimeAnimatorController.Transition Take(RuntimeAnimatorController.Transition[] transitions, Slot slot)
		{
			if (transitions == null) return null;
			foreach (RuntimeAnimatorController.Transition t in transitions)
			{
				RuntimeAnimatorController.Condition[] conditions = t.conditions ?? new RuntimeAnimatorController.Condition[0];
				if (conditions.Length == 0 && t.exitTime < 0f || t.exitTime >= 0f && Info(slot.state, slot.time).normalizedTime < t.exitTime)
					continue;
				if (!Array.TrueForAll(conditions, Holds)) continue;
				foreach (RuntimeAnimatorController.Condition c in conditions)
					if (Array.IndexOf(mController.triggers ?? new string[0], c.parameter) >= 0) ResetTrigger(c.parameter);
				return t;
			}
			return null;
		}

		bool Holds(RuntimeAnimatorController.Condition c)
		{
			float v = Get(StringToHash(c.parameter));
			switch (c.mode)
			{
				case RuntimeAnimatorController.ConditionMode.If: return v != 0f;
				case RuntimeAnimatorController.ConditionMode.IfNot: return v == 0f;
				case RuntimeAnimatorController.ConditionMode.Greater: return v > c.threshold;
				case RuntimeAnimatorController.ConditionMode.Less: return v < c.threshold;
				case RuntimeAnimatorController.ConditionMode.Equals: return v == c.threshold;
				default: return v != c.threshold;
			}
		}

		// Leaves the state playing and enters the next: exit, then the sub-state machines left and entered, then enter.
		void Enter(int layer, RuntimeAnimatorController.State next)
		{
			Slot slot = mSlots[layer];
			RuntimeAnimatorController.State previous = slot.state;
			if (previous != null)
			{
				float time = slot.time;
				Call(previous, b => b.OnStateExit(this, Info(previous, time), layer));
				if (previous.machine != next.machine) CallMachine(previous.machine, b => b.OnStateMachineExit(this, StringToHash(previous.machine)));
			}
			if (mSlots == null || mSlots[layer] != slot) return;
			slot.state = next;
			slot.time = 0f;
			if (previous == null || previous.machine != next.machine) CallMachine(next.machine, b => b.OnStateMachineEnter(this, StringToHash(next.machine)));
			Call(next, b => b.OnStateEnter(this, Info(next, 0f), layer));
		}

		// A state's behaviours get its callbacks, and so do those of the sub-state machine it stands in.
		void Call(RuntimeAnimatorController.State state, Action<StateMachineBehaviour> call)
		{
			CallMachine(state.machine, call);
			StateMachineBehaviour[] list;
			if (mBehaviours.TryGetValue(state, out list)) Run(list, call);
		}

		void CallMachine(string machine, Action<StateMachineBehaviour> call)
		{
			StateMachineBehaviour[] list;
			if (machine != null && mBehaviours.TryGetValue(machine, out list)) Run(list, call);
		}

		void Run(StateMachineBehaviour[] behaviours, Action<StateMachineBehaviour> call)
		{
			foreach (StateMachineBehaviour b in behaviours)
			{
				try { call(b); }
				catch (Exception e) { Debug.LogException(e, this); }
			}
		}

		/// <summary>
		/// Unity returns null for a bone the avatar lacks; here a child named after the bone is
		/// found at any depth, or created under this transform, and then cached.
		/// </summary>
		public Transform GetBoneTransform(HumanBodyBones humanBoneId)
		{
			if (mBones == null)
				mBones = new Dictionary<HumanBodyBones, Transform>();
			Transform bone;
			if (mBones.TryGetValue(humanBoneId, out bone) && bone != null)
				return bone;
			bone = FindDeep(transform, humanBoneId.ToString());
			if (bone == null)
			{
				bone = new GameObject(humanBoneId.ToString()).transform;
				bone.SetParent(transform, false);
			}
			return mBones[humanBoneId] = bone;
		}

		static Transform FindDeep(Transform t, string name)
		{
			for (int i = 0; i < t.childCount; i++)
			{
				Transform c = t.GetChild(i);
				if (c.name == name)
					return c;
				c = FindDeep(c, name);
				if (c != null)
					return c;
			}
			return null;
		}

		/// <summary>
		/// The IK setters are ignored, and OnStateIK is never called here.
		/// </summary>
		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
	}

	public struct AnimatorStateInfo
	{
		string mName, mTag;
		float mTime;

		internal AnimatorStateInfo(string name, string tag, float time) { mName = name; mTag = tag; mTime = time; }

		public float normalizedTime { get { return mTime; } }
		public int shortNameHash { get { return Animator.StringToHash(mName ?? ""); } }
		public bool IsName(string name) { return mName == name || (name != null && name.EndsWith("." + mName)); }
		public bool IsTag(string tag) { return mTag != null && mTag == tag; }
	}

	// The animator controller asset, from a JSON file of its fields: the parameters that are triggers (a transition that
	// uses one resets it), and the layers with their states (tag, clip length, looping, events at their times in
	// seconds, behaviours, the sub-state machine they stand in) and transitions (conditions, normalized exit time).
	public class RuntimeAnimatorController : Object
	{
		public enum ConditionMode { If, IfNot, Greater, Less, Equals, NotEqual }

		[Serializable]
		public class Condition
		{
			public string parameter;
			public ConditionMode mode;
			public float threshold;
		}

		[Serializable]
		public class Transition
		{
			public string destination;
			public float exitTime = -1f;
			public Condition[] conditions;
		}

		[Serializable]
		public class Event
		{
			public float time;
			public string function;
		}

		[Serializable]
		public class State
		{
			public string name, tag, machine, speedParameter;
			public float length = 1f;
			public bool loop;
			public Event[] events;
			public StateMachineBehaviour[] behaviours;
			public Transition[] transitions;
		}

		[Serializable]
		public class Machine
		{
			public string name;
			public StateMachineBehaviour[] behaviours;
		}

		[Serializable]
		public class Layer
		{
			public string name, defaultState;
			public State[] states;
			public Machine[] machines;
			public Transition[] anyState;
		}

		public string[] triggers;
		public Layer[] layers;

		/// <summary>
		/// Always empty, where Unity lists the controller's clips.
		/// </summary>
		public AnimationClip[] animationClips { get { return new AnimationClip[0]; } }
	}

	public class AnimationClip : Object
	{
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
		public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
	}

	public class Animation : Behaviour
	{
		/// <summary>
		/// Plays nothing and always reports success.
		/// </summary>
		public bool Play(string animation, PlayMode mode) { return true; }
	}

	[Serializable]
	public class AnimationCurve
	{
		/// <summary>
		/// Returns the time clamped to 0..1, where Unity evaluates the curve's keyframes.
		/// </summary>
		public float Evaluate(float time) { return Mathf.Clamp01(time); }
	}

	[Serializable]
	public class Gradient
	{
		/// <summary>
		/// Always white, where Unity evaluates the gradient's colour keys.
		/// </summary>
		public Color Evaluate(float time) { return Color.white; }
	}
}
