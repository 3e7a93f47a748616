/*
 * Sorts the male and female model objects and armour objects under the scene's "Models" and
 * "Armours" objects into three tiers by their names, then offers GUILayout toggle helpers to pick
 * a model or armour piece per tier. Start must run first, since it builds the two Models lists
 * that every other method indexes by tier. Picking an armour piece calls BindArmour, which maps
 * every transform under the model's "mixamorig:Hips" by name and swaps each skinned renderer's
 * bones for the matching transforms.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Debug = UnityEngine.Debug;

public class GladiatorTool : MonoBehaviour
{
	public RuntimeAnimatorController animController;

	List<Models> males;
	List<Models> females;

	int male;
	int klass;
	Transform modelTx;

	string[] clipNames;

    void Start()
    {
		male = 0;		
		klass = 0;
		males = new List<Models>(3);
		females = new List<Models>(3);
		for(int i = 0; i < 3; i += 1)
		{
			males.Add(new Models());
			females.Add(new Models());
		}

		modelTx = GameObject.Find("Models").transform;
		var tx = modelTx.FindChild("Male").transform;
		foreach(Transform t in tx)
		{
			int k = 0;
			// The second character of the child's name sets the tier: 'L' is 0, 'M' 1, 'H' 2, and
			// any other character falls back to 0. A name shorter than two characters throws here.
			if(t.name[1] == 'L') k = 0;
			else if(t.name[1] == 'M') k = 1;
			else if(t.name[1] == 'H') k = 2;	
			
			males[k].models.Add(t.gameObject);
		}
		tx = modelTx.FindChild("Female").transform;
		foreach(Transform t in tx)
		{
			int k = 0;
			if(t.name[1] == 'L') k = 0;
			else if(t.name[1] == 'M') k = 1;
			else if(t.name[1] == 'H') k = 2;	
			
			females[k].models.Add(t.gameObject);
		}	
		
		tx = GameObject.Find("Armours").transform;
		foreach(Transform t in tx)
		{
			List<Models> list;
			int k = 0;
			// The last letter sets the tier, with both "F" and "H" giving 2. A leading "F" sends
			// the piece to the female list. "Ga" is tested before "Gr", and anything else counts
			// as body armour.
			if(t.name.EndsWith("F")) k = 2;
			else if(t.name.EndsWith("H")) k = 2;
			else if(t.name.EndsWith("M")) k = 1;
			else if(t.name.EndsWith("L")) k = 0;
			if(t.name.StartsWith("F")) list = females;
			else list = males;
			
			if(t.name.Contains("Ga")) list[k].gauntles.Add(t.gameObject);
			else if(t.name.Contains("Gr")) list[k].greaves.Add(t.gameObject);
			else list[k].armours.Add(t.gameObject);
		}

		var clips = animController.animationClips;
		clipNames = new string[clips.Length];
		for(int i = 0; i < clips.Length; i++)
		{
			clipNames[i] = clips[i].name;
		}
    }

	GameObject GetCurrentModel()
	{
		if(male == 0)
		{
			// A modelIndex of -1 means no model is chosen for this tier, so null is returned
			// instead of indexing the list.
			if(males[klass].modelIndex != -1) return males[klass].models[males[klass].modelIndex];
			else return null;
		}
		else
		{
			if(females[klass].modelIndex != -1) return females[klass].models[females[klass].modelIndex];
			else return null;
		}
	}

	/// <summary>
	/// Only the male lists are switched. An object stays active only if it is in tier grp and sits
	/// at that tier's chosen index. For example, grp 1 turns off every object in tiers 0 and 2.
	/// </summary>
	void EnableKlassGroup( int grp)
	{
		for(int i = 0; i < 3; i++)
		{
			for(int j = 0; j < males[i].armours.Count; j++)
			{
				males[i].armours[j].SetActive(i == grp && males[i].armourIndex == j);
			}
			for(int j = 0; j < males[i].models.Count; j++)
			{
				males[i].models[j].SetActive(i == grp && males[i].modelIndex == j);
			}
		}

		klass = grp;
	}


	/// <summary>
	/// No toggles are drawn until the tier has a chosen model. Clicking an unselected piece hides
	/// the previous one, shows the new one and binds it to that model. The new index is written
	/// through the ref and also returned.
	/// </summary>
	int SelectArmourPiece(Models models, List<GameObject> list, ref int current)
    {
		if(models.modelIndex != -1)
		{
			for(int i = 0; i < list.Count; i++)
			{
				bool on = GUILayout.Toggle(i == current, list[i].name);
				if(on && i != current)
				{
					if(current != -1) list[current].SetActive(false);
					current = i;
					list[current].SetActive(true);
					
					BindArmour(list[i], models.models[models.modelIndex]);
				}
			}
		}
		return current;
    }
	
	int SelectModels(List<GameObject> models, int current)
	{
		for(int i = 0; i < models.Count; i++)
		{
			bool on = GUILayout.Toggle(i == current, models[i].name);
			if(on && i != current)
			{
				// A negative current means nothing was shown yet, so nothing is hidden.
				if(current >= 0) models[current].SetActive(false);
				current = i;
				models[current].SetActive(true);
				models[current].transform.localPosition = Vector3.zero;
				models[current].transform.localRotation = Quaternion.identity;
			}
		}		
		return current;
    }

	void BindArmour(GameObject armour, GameObject model)
    {
		armour.transform.localPosition = Vector3.zero;
		armour.transform.localRotation = Quaternion.identity;
		
		BindSkinned(armour.transform, model.transform.FindChild("mixamorig:Hips"));
    }

    public static void BindSkinned(Transform target, Transform newRoot)
    {
        SkinnedMeshRenderer[] skins = target.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (skins.Length > 0)
        {
			BindBones(skins, newRoot);            		
        }
    }

    public static void BindBones(SkinnedMeshRenderer[] renderers, Transform rootBone)
    {	
        if (rootBone != null)
        {
			if(renderers != null && renderers.Length > 0)
			{
				// The map is keyed by transform name, so two bones with the same name under the
				// root make Add throw.
				var map = new Dictionary<string, Transform>(54);
				MapBonesRecursive(map, rootBone);
				foreach(var rend in renderers) Remap(map, rend);
			}
        }
    }

    public static void MapBonesRecursive(Dictionary<string, Transform> map, Transform t)
    {
        map.Add(t.name, t);
        for (int i = 0; i < t.childCount; i++)
        {
            MapBonesRecursive(map, t.GetChild(i));
        }
    }

    public static void Remap(Dictionary<string, Transform> map, SkinnedMeshRenderer skinned)
    {
        if (skinned != null)
        {
            var bonesTxs = new List<Transform>();
            Transform[] skinTxs = skinned.bones;

            foreach (Transform t in skinTxs)
            {
                if (map.ContainsKey(t.name)) bonesTxs.Add(map[t.name]);
                else Debug.LogErrorFormat("Missing bone: {0}", t.name);
            }

            // Bones are replaced only if every bone name was found; one missing bone leaves the
            // renderer unchanged. The root bone is then looked up by its name, which must also be
            // in the map.
            if (bonesTxs.Count == skinTxs.Length)
            {
                skinned.bones = bonesTxs.ToArray();
                skinned.rootBone = map[skinned.rootBone.name];
            }
        }
    }

	class Models
	{
		public List<GameObject> models = new List<GameObject>(10);
		public List<GameObject> armours = new List<GameObject>(10);
		public List<GameObject> gauntles = new List<GameObject>(10);
		public List<GameObject> greaves = new List<GameObject>(10);
	
		/// <summary>
		/// -1 marks "nothing selected" for each of the four lists.
		/// </summary>
		public int modelIndex = -1;
		public int armourIndex = -1;
		public int gauntletsIndex = -1;
		public int greavesIndex = -1;
	}
}
