/*
 * Sets a UIWidget color on a target object, which defaults to this object. The color is one of
 * eight inspector colors, picked either by index or by a name from names, where the i-th name maps
 * to the i-th color.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UIWidget))]
public class WidgetColorChanger : MonoBehaviour {

	public Color color0;
	public Color color1;
	public Color color2;
	public Color color3;
	public Color color4;
	public Color color5;
	public Color color6;
	public Color color7;
	public string[] names;
	public GameObject target;
	private Dictionary<string, Color> colorDict;

	void Awake() {
		if (target == null) {
			target = gameObject;
		}
		if (names != null) {
			colorDict = new Dictionary<string, Color>(names.Length);
			for (int i = 0; i < names.Length; i++) {
				// Names past the eighth map to white through GetColor's default case, and a
				// duplicate name makes Dictionary.Add throw.
				colorDict.Add(names[i], GetColor(i));
			}
		}
	}
	public void SetNeutral() {
		target.GetComponent<UIWidget>().color = Color.white;
    }
	public Color GetColor(int index) {
		switch (index) {
		case 0:
			return color0;
		case 1:
			return color1;
		case 2:
			return color2;
		case 3:
			return color3;
		case 4:
			return color4;
		case 5:
			return color5;
		case 6:
			return color6;
		case 7:
			return color7;
		default:
			return Color.white;
		}
	}
	public void SetColor(int index) {
		target.GetComponent<UIWidget>().color = GetColor(index);
	}

	public void SetColor(string name) {
		// An unknown name, or a null names array, leaves the color unchanged.
		if (colorDict != null && colorDict.ContainsKey(name)) {
			target.GetComponent<UIWidget>().color = colorDict[name];
		}
	}
}
