/*
 * Maps stat names to icon sprite names. The SortedList keeps its keys in order, and a duplicate
 * key in this initializer throws when the list is built.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class IconMapping {
	public static SortedList<string, string> stats_icons = new SortedList<string, string>{
		{ "energy", 	"ico_energy"},
		{ "attack", 	"ico_attack"},
		{ "defense", 	"ico_defense"},
		{ "strength", 	"ico_force"},
		{ "agility", 	"ico_agility"},
		{ "stamina", 	"ico_stamina"},
		{ "KO%",		"shop/consum_KOlethal"},
		{ "KORECOVERY%","shop/consum_KOrecovery"}
	};
}
