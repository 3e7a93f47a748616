// Stand-in for the Unity engine: animation state (parameters and the state played, no posing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		Dictionary<int, float> mParams;
		Dictionary<HumanBodyBones, Transform> mBones;
		string mState = "";
		float mStateStart;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public Vector3 velocity { get { return Vector3.zero; } }

		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name)
				h = (h ^ c) * 16777619;
			return (int)h;
		}

		Dictionary<int, float> Params { get { return mParams ?? (mParams = new Dictionary<int, float>()); } }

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
		public void SetLayerWeight(int layerIndex, float weight) { }

		public void Play(string stateName) { Play(stateName, -1); }

		public void Play(string stateName, int layer)
		{
			mState = stateName ?? "";
			mStateStart = Time.time;
		}

		public void Stop() { }
		public bool IsInTransition(int layerIndex) { return false; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo(mState, Time.time - mStateStart);
		}

		public T[] GetBehaviours<T>() where T : StateMachineBehaviour
		{
			return new T[0];
		}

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

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
	}

	public struct AnimatorStateInfo
	{
		string mName;
		float mTime;

		internal AnimatorStateInfo(string name, float time) { mName = name; mTime = time; }

		public float normalizedTime { get { return mTime; } }
		public int shortNameHash { get { return Animator.StringToHash(mName ?? ""); } }
		public bool IsName(string name) { return mName == name || (name != null && name.EndsWith("." + mName)); }
		public bool IsTag(string tag) { return false; }
	}

	public class RuntimeAnimatorController : Object
	{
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
		public bool Play(string animation, PlayMode mode) { return true; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public float Evaluate(float time) { return Mathf.Clamp01(time); }
	}

	[Serializable]
	public class Gradient
	{
		public Color Evaluate(float time) { return Color.white; }
	}
}
