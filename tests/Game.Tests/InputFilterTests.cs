/*
 * Tests for player text input and name generation. A name field is given typed text that contains
 * emoji. The symbols filter is checked one character at a time, with the character before it
 * already in the builder. The name database is checked for the names and aliases it builds from
 * its entries.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class InputFilterTests
	{
		[Fact]
		public void NameField_DropsEmojiFromTypedText()
		{
			// The loop is reset and one frame is run before the message, so the new component has
			// been through a frame when OnInput arrives.
			PlayerLoop.Reset();
			GameObject go = new GameObject("NameInput");
			ChangeNameInputField input = go.AddComponent<ChangeNameInputField>();
			PlayerLoop.Frame();

			go.SendMessage("OnInput", "Bo\U0001F600b \U0001F44D!");

			Assert.Equal("Bob !", input.text);
		}

		/// <summary>
		/// In the last two rows the text ends in a high surrogate. For the first pair the filter
		/// returns '\0' and also removes that surrogate from the builder. For the second pair it
		/// returns the low half and leaves the text as it was.
		/// </summary>
		[Theory]
		[InlineData('x', '\u2192', '\0', false)]
		[InlineData('x', '\u3000', '\0', false)]
		[InlineData('x', 'a', 'a', false)]
		[InlineData('x', '\u00e8', '\u00e8', false)]
		[InlineData('\ud835', '\udc00', '\0', true)]
		[InlineData('\ud83d', '\ude00', '\ude00', false)]
		public void SymbolsFilter_RejectsSymbolBlocks(char previous, char ch, char result, bool dropsPrevious)
		{
			StringBuilder current = new StringBuilder("x" + previous);
			Assert.Equal(result, UIInputFilter.SymbolsFilter(current, ch));
			Assert.Equal(dropsPrevious ? "x" : "x" + previous, current.ToString());
		}

		[Fact]
		public void NameDatabase_BuildsNamesFromTwoEntriesOfTheGender()
		{
			NameDatabase names = ScriptableObject.CreateInstance<NameDatabase>();
			names.maleData = new[] { "Marco;Rossi;The Hammer", "Luca;Bianchi;Iron Fist" };
			names.femalData = new[] { "Giulia;Rinaldi;The Storm", "Sara;Moretti;Quicksilver" };
			// Each expected name joins the first or second field of one entry with the first or
			// second field of the other, in either order; no name joins two fields of the same
			// entry.
			HashSet<string> maleNames = new HashSet<string> { "Marco Luca", "Marco Bianchi", "Rossi Luca", "Rossi Bianchi",
				"Luca Marco", "Luca Rossi", "Bianchi Marco", "Bianchi Rossi" };

			// Seeding each round makes the draws repeatable; for 'F' only the alias is checked.
			for (int seed = 0; seed < 10; seed++)
			{
				UnityEngine.Random.InitState(seed);
				string name, alias;
				names.GetRandomName('M', out name, out alias);
				Assert.Contains(name, maleNames);
				Assert.Contains(alias, new[] { "The Hammer", "Iron Fist" });

				names.GetRandomName('F', out name, out alias);
				Assert.Contains(alias, new[] { "The Storm", "Quicksilver" });
			}
		}
	}
}
