/*
 * Holds camera placement and three shake strengths, filled from CSV text by Load, which reads rows
 * in a fixed order through SimpleImporter.
 */
using UnityEngine;

public class HIDCameraConfig : ScriptableObject
{
	public Params cameraParams;
	public ShakeParams weakShake = new ShakeParams();
	public ShakeParams normalShake = new ShakeParams();
	public ShakeParams strongShake = new ShakeParams();
	
	[System.Serializable]
	public class Params
	{
		public string strategy;
		public float height;
		public float dist;
		public float centerSlider;
		public float targetSlider;
		public float targetHeighOffset;
		public float fov;
		
		public void FromCSV(SimpleImporter importer)
		{
			strategy = importer.GetString(0);
			fov = importer.GetFloat(1);
			height = importer.GetFloat(2);
			// Columns 3 and 5 are not read.
			dist = importer.GetFloat(4);
			centerSlider = importer.GetFloat(6);
			targetSlider = importer.GetFloat(7);
			targetHeighOffset = importer.GetFloat(8);
		}
	}
	
	[System.Serializable]
	public class ShakeParams
	{
		public int threshold;
		public float shakeDuration;
		public float shakeStrength;
		public int shakeVibrato;
		
		public void FromCSV(SimpleImporter r)
		{
			threshold      = r.GetInt(1, 0);
			// Raw values are scaled on load, e.g. a duration of 50 becomes 0.5 and a strength of 5
			// becomes 0.5.
			shakeDuration  = r.GetFloat(2) * 0.01f;
			shakeStrength  = r.GetFloat(3) * 0.1f;
			shakeVibrato   = r.GetInt(4, 0);
		}
	}

	public void Load(string data)
	{	
		SimpleImporter si = new SimpleImporter(data);
		// One MoveNext precedes each later read, and an extra one is made before the weak and the
		// camera reads, so one row is passed over before each of those two.
		si.MoveNext();
		si.MoveNext();

	    // weak params
		weakShake.FromCSV(si);
		si.MoveNext();

	    // normal params
		normalShake.FromCSV(si);
		si.MoveNext();

	    // strong params
		strongShake.FromCSV(si);
		si.MoveNext();

		si.MoveNext();

		// camera params
		cameraParams.FromCSV(si);
	}
}
