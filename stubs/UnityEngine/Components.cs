// Stand-in for the Unity engine: cameras, lights, audio, renderers, colliders, rigidbodies, particles (state only, no output).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float orthographicSize = 5f;
		public bool orthographic;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int eventMask = -1;
		public int cullingMask = -1;
		public RenderTexture targetTexture;

		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		float PixelWidth { get { return rect.width * Screen.width; } }
		float PixelHeight { get { return rect.height * Screen.height; } }
		float Aspect { get { return PixelHeight > 0f ? PixelWidth / PixelHeight : 1f; } }
		float HalfHeightAt(float depth) { return orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeightAt(p.z);
			if (Mathf.Abs(h) < 1e-6f)
				return new Vector3(0f, 0f, p.z);
			return new Vector3((p.x / (h * Aspect) + 1f) * 0.5f * PixelWidth + rect.x * Screen.width,
				(p.y / h + 1f) * 0.5f * PixelHeight + rect.y * Screen.height, p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = HalfHeightAt(position.z);
			float nx = PixelWidth > 0f ? (position.x - rect.x * Screen.width) / PixelWidth * 2f - 1f : 0f;
			float ny = PixelHeight > 0f ? (position.y - rect.y * Screen.height) / PixelHeight * 2f - 1f : 0f;
			Vector3 p = new Vector3(nx * h * Aspect, ny * h, position.z);
			return transform.position + transform.rotation * p;
		}
	}

	public class Light : Behaviour
	{
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}

	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		bool mPlaying;
		float mEndTime;

		/// <summary>
		/// No sound is made: playing is judged from the clip's length alone, so a non-looping clip
		/// counts as playing until that many seconds of Time.time have passed.
		/// </summary>
		public bool isPlaying { get { return mPlaying && (loop || Time.time < mEndTime); } }

		public void Play() { PlayDelayed(0f); }

		public void PlayDelayed(float delay)
		{
			mPlaying = clip != null;
			mEndTime = Time.time + delay + (clip != null ? clip.length : 0f);
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null)
				return;
			float end = Time.time + clip.length;
			if (!isPlaying || end > mEndTime)
				mEndTime = end;
			mPlaying = true;
		}

		public void Stop() { mPlaying = false; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> mColors = new Dictionary<string, Color>();

		public void SetColor(string name, Color color) { mColors[name] = color; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
	}

	public class RenderTexture : Texture
	{
	}

	public class Mesh : Object
	{
		public Bounds bounds { get; set; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Renderer : Component
	{
		Material mMaterial;

		public bool enabled { get; set; } = true;
		public Material material { get { return mMaterial ?? (mMaterial = new Material()); } set { mMaterial = value; } }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		Transform[] mBones = new Transform[0];

		public Transform[] bones { get { return mBones; } set { mBones = value ?? new Transform[0]; } }
		public Transform rootBone { get; set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		/// <summary>
		/// Unity gives each collider shape's world bounds; here only BoxCollider overrides this, so
		/// sphere and capsule colliders report a zero-size box at the transform's position.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); }
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
	}

	public class Collider2D : Behaviour
	{
	}

	public class ControllerColliderHit
	{
		public Collider collider { get; internal set; }
		public Vector3 moveDirection { get; internal set; }
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		/// <summary>
		/// Nothing moves the body by this velocity or applies gravity, as Unity's physics step
		/// would.
		/// </summary>
		public Vector3 velocity;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		/// <summary>
		/// Sets the rotation at once, where Unity applies it at the next physics step.
		/// </summary>
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
	}

	public class ParticleSystem : Component
	{
		MinMaxCurve mVelocityX, mVelocityZ;
		bool mPlaying;

		/// <summary>
		/// Always zero, even while playing: no particles are emitted.
		/// </summary>
		public int particleCount { get { return 0; } }
		public bool isPlaying { get { return mPlaying; } }
		public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { mPlaying = true; }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { mPlaying = false; }
		public void Clear(bool withChildren) { }

		public struct MinMaxCurve
		{
			public float constantMin { get; set; }
			public float constantMax { get; set; }
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem mSystem;

			internal VelocityOverLifetimeModule(ParticleSystem system) { mSystem = system; }

			public MinMaxCurve x { get { return mSystem.mVelocityX; } set { mSystem.mVelocityX = value; } }
			public MinMaxCurve z { get { return mSystem.mVelocityZ; } set { mSystem.mVelocityZ = value; } }
		}
	}
}
