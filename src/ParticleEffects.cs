/*
 * Pools particle effect objects by effect name and plays them at given positions through a static
 * instance set in Start. Each prefab gets five inactive copies. EmitParticles hands one out, or
 * makes a new one when its pool is empty, and the attached AutoDestroyParticles returns it once no
 * particles remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleEffects : MonoBehaviour
{
	/// <summary>
	/// Indices into prefabs and effectNames, which must stay in the same order.
	/// </summary>
	public const int HITBLOW = 0;
	public const int BLOOD   = 1;
	public const int DUST    = 2;
	public const int WOOD    = 3;
	public const int SPARKS  = 4;

	private static ParticleEffects instance;
	
	[SerializeField] string[] effectNames = { "eff-hit", "eff-blood", "eff-dust",
			"eff-wood", "eff-sparks"};

	// config
    [SerializeField] GameObject[] prefabs;
    [SerializeField] ParticleSystem deathPuddle;

	// pools
	Dictionary<string, List<GameObject>> pools;

	public float puddleYOffset;
	
	public class AutoDestroyParticles : MonoBehaviour
	{
        ParticleSystem system;
		
		void Start()
		{
            system = GetComponent<ParticleSystem>();
		}
		
		void DestroyOnEnd()
		{
			Destroy(gameObject);
		}
		
		void Update()
		{
			// Runs each frame while the object is active; recycling deactivates it, which stops
			// these checks until it is handed out again.
			if(system.particleCount == 0)
			{
				ParticleEffects.Instance.Recycle(gameObject);
			}
		}
	}
	
	void Start()
	{
		instance = this;
        pools = new Dictionary<string, List<GameObject>>();

        for (int i = 0; i < prefabs.Length; ++i)
        {
            // effectNames needs at least as many entries as prefabs, since names are read by the
            // same index.
            string name = effectNames[i];
            List<GameObject> pool = new List<GameObject>();
            // roughly 5 of each particle should suffice
            for (int j = 0; j < 5; ++j)
            {
                GameObject go = Instantiate(prefabs[i]);
                go.AddComponent<AutoDestroyParticles>();
                go.name = name;
                go.SetActive(false);
                pool.Add(go);
            }

            pools.Add(name, pool);
        }
	}
	
	public static ParticleEffects Instance
	{
		get { return instance; }
	}
	
	void Recycle(GameObject go)
	{
		go.SetActive(false);
		// The pool key comes from the object's name, which is why every copy is renamed to its
		// effect name.
		pools[go.name].Add(go);
	}
	
	public ParticleSystem EmitDeathPuddle(Vector3 pos)
	{
		pos.y = puddleYOffset;
		deathPuddle.transform.position = pos;
		deathPuddle.Play();
		return deathPuddle;
	}
	
    public ParticleSystem EmitParticles(int particleType, Vector3 pos)
    {
        GameObject particles = FromPool(prefabs[particleType], effectNames[particleType]);
        particles.transform.position = pos;
        particles.transform.localRotation = Quaternion.identity;
        ParticleSystem ps = particles.GetComponent<ParticleSystem>();
        ps.Play();

        return ps;
	}
	
	public ParticleSystem EmitHitBlow(Vector3 position)
	{
        return EmitParticles(HITBLOW, position);
	}
	
	public ParticleSystem EmitBlood(Vector3 position)
	{
        return EmitParticles(BLOOD, position);
	}
	
	public ParticleSystem EmitDust(Vector3 position)
	{
        return EmitParticles(DUST, position);
	}
	
	GameObject FromPool(GameObject prefab, string effName)
	{
		List<GameObject> pool = pools[effName];
		if(pool.Count > 0)
		{
			// Objects are taken from the end of the list; a fresh instance made below joins the
			// pool when it is first recycled, so pools grow to peak use.
			GameObject pgo = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
			pgo.SetActive(true);
			return pgo;
		}
		
		GameObject go = Instantiate(prefab) as GameObject;
		go.AddComponent<AutoDestroyParticles>();
		go.name = effName;
		return go;
	}
}
