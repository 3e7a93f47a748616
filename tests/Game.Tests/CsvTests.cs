/*
 * Tests the semicolon-separated table reader and the importer built on it. CsvStreamReader splits
 * text into records and fields, keeps quoted separators and line breaks, and skips blank lines.
 * CSVImporter reads a header row and then a type row, and maps each data row either onto an object
 * or onto typed getters looked up by column name, including groups of dotted columns. Each test
 * builds its input inline and checks the parsed values.
 */
using System;
using System.Collections.Generic;
using CsvHelper;
using Xunit;

namespace Game.Tests
{
	public class CsvTests
	{
		[Fact]
		public void Importer_ParsesEveryRowOfATable()
		{
			// The second line holds column types and is not data, so only the two rows after it
			// are parsed; the empty cells in the CAT_LEVEL_2 row are checked below.
			const string data =
				"id;type;minLevel;icon\n" +
				"string;string;int;string\n" +
				"TUTORIAL;TUTORIAL;1;icon_tut\n" +
				"CAT_LEVEL_2;LEVEL;;\n";

			List<ChallengeCategory> rows = new CSVImporter(data, true, true).Parse<ChallengeCategory>();

			Assert.Equal(2, rows.Count);
			Assert.Equal("TUTORIAL", rows[0].id);
			Assert.Equal("TUTORIAL", rows[0].type);
			Assert.Equal(1, rows[0].minLevel);
			Assert.Equal("icon_tut", rows[0].icon);
			Assert.Equal("CAT_LEVEL_2", rows[1].id);
			// An empty int cell parses to 0, and an empty string cell parses to null.
			Assert.Equal(0, rows[1].minLevel);
			Assert.Null(rows[1].icon);
		}

		[Fact]
		public void Reader_QuotesKeepSeparatorsAndLineBreaks()
		{
			// The quoted "b;c" stays one field, and the bare \n after the last closing quote ends
			// the first record. The asserted values show how a doubled quote and a quoted CRLF
			// come back.
			CsvStreamReader reader = new CsvStreamReader("a;\"b;c\";\"x\"\"y\";\"l1\r\nl2\"\nnext");

			Assert.True(reader.ReadRecord());
			Assert.Equal(new[] { "a", "b;c", "xy", "l1\\nl2" }, reader.Fields);
			Assert.True(reader.ReadRecord());
			Assert.Equal(new[] { "next" }, reader.Fields);
		}

		[Fact]
		public void Reader_SkipsBlankLinesAndStopsAtTheEnd()
		{
			// ReadHeaders consumes the first line into Headers. Blank lines, whether CRLF or LF,
			// are skipped between records and after the last one.
			CsvStreamReader reader = new CsvStreamReader("h1;h2\r\n\r\n\n1;2\r\n\r\n3;4\r\n");
			reader.ReadHeaders();

			Assert.Equal(new[] { "h1", "h2" }, reader.Headers);
			Assert.True(reader.ReadRecord());
			Assert.Equal(new[] { "1", "2" }, reader.Fields);
			Assert.True(reader.ReadRecord());
			Assert.Equal(new[] { "3", "4" }, reader.Fields);
			// At the end, ReadRecord returns false and leaves Fields empty rather than holding the
			// last record.
			Assert.False(reader.ReadRecord());
			Assert.Empty(reader.Fields);
		}

		[Fact]
		public void Importer_MapsDottedHeadersUnderEachPrefix()
		{
			// Dotted headers group columns under a prefix. GetPrice("PRICE") builds Credits from
			// PRICE.coins and PRICE.gems, and GetInt("PRICE") is expected to give 20, the value of
			// PRICE.coins.
			const string data =
				"id;PRICE.coins;PRICE.gems;LVL.a;LVL.b;LVL.c\n" +
				"string;int;int;int;int;int\n" +
				"item;20;3;4;;7\n";
			CSVImporter importer = new CSVImporter(data, true, true);
			Assert.True(importer.MoveNext());

			VirtualCurrency.Credits price = importer.GetPrice("PRICE");
			Assert.Equal(20, price.coins);
			Assert.Equal(3, price.gems);
			Assert.Equal(3, importer.GetInt("PRICE.gems"));
			Assert.Equal(20, importer.GetInt("PRICE"));
			// GetIntArray keeps the empty LVL.b as 0 so positions line up (4, 0, 7), while GetList
			// skips the empty cell and gives 4, 7.
			Assert.Equal(new[] { 4, 0, 7 }, importer.GetIntArray("LVL"));
			Assert.Equal(new List<int> { 4, 7 }, importer.GetList("LVL", int.Parse));
		}

		[Fact]
		public void Importer_EmptyCellsMissingColumnsAndBadNumbers()
		{
			const string data =
				"id;count;flag;off;name\n" +
				"string;int;bool;bool;string\n" +
				"x;;0;;\n";
			CSVImporter importer = new CSVImporter(data, true, true);
			importer.MoveNext();

			// The count cell is empty, so the given default of 5 is returned.
			Assert.Equal(5, importer.GetInt("count", 5));
			Assert.True(importer.GetBool("flag"));
			// An empty bool cell reads as false.
			Assert.False(importer.GetBool("off"));
			Assert.Null(importer.GetString("name"));
			// The Try getters return null or 0 for an unknown column, while GetInt throws
			// KeyNotFoundException for it and FormatException for a non-numeric cell such as "x".
			Assert.Null(importer.TryGetString("missing"));
			Assert.Equal(0, importer.TryGetInt("missing"));
			Assert.Throws<KeyNotFoundException>(() => importer.GetInt("missing"));
			Assert.Throws<FormatException>(() => importer.GetInt("id"));
		}
	}
}
