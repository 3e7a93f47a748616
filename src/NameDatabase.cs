/*
 * Generates random names for either gender from string arrays whose entries are ';'-separated
 * tokens. The first two tokens are candidate name parts and the third is an alias.
 */
using UnityEngine;

[CreateAssetMenu]
public class NameDatabase : ScriptableObject {

	public string[] femalData;
	public string[] maleData;

	public void GetRandomName(char gender, out string name, out string alias){
		if(gender == 'M') {
			name = RandomChoiceNameSurname(maleData);
			alias = RandomChoiceAlias(maleData);
		} else {
			name = RandomChoiceNameSurname(femalData);
			alias = RandomChoiceAlias(femalData);
		}
	}

	string RandomChoiceNameSurname(string[] data) {
		string result = null;
		do {
			// Needs at least two entries, since the loop below keeps drawing until the two indices
			// differ.
			int first = Random.Range(0,data.Length);
			int second = Random.Range(0,data.Length);

			while(second == first) {
				second = Random.Range(0,data.Length);
			}

			string firstname = null;
			string secondname = null;
			string[] tokensFirst = data[first].Split(new char[]{';'});
			string[] tokensSecond = data[second].Split(new char[]{';'});

			// Each part uses its entry's first token with 60% probability and the second token
			// otherwise.
			if(Random.value < 0.6f) {
				firstname = tokensFirst[0];
			} else {
				firstname = tokensFirst[1];
			}

			if(Random.value < 0.6f) {
				secondname = tokensSecond[0];
			} else {
				secondname = tokensSecond[1];
			}

			// The pair is redrawn until it fits in 18 characters, space included.
			result = firstname + " " + secondname;
		} while(result.Length > 18);

		return result;
	}

	string RandomChoiceAlias(string[] data) {
		int first = Random.Range(0,data.Length);
		string[] token = data[first].Split(new char[]{';'});
		return token[2];
	}

}
