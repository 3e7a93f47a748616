/*
 * Reads CSV text into named XP charts. The first column is skipped, each later header names one
 * chart, and each data row adds one level per non-blank cell. LoadXpTable replaces all charts,
 * while LoadLevelTable adds to them, and a repeated chart name makes Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;

public class XpTable
{

	private Dictionary<string,XpChart> _xpCharts;

	public XpTable()
	{
		_xpCharts = new Dictionary<string,XpChart>();
	}

	public void LoadXpTable(string data)
	{
		_xpCharts.Clear();
		ParseXpCharts(data);
	}

    public void LoadLevelTable(string data)
    {
        ParseXpCharts(data);
    }

	public XpChart GetChart(string name)
	{
		return _xpCharts[name];
	}

	private void ParseXpCharts(string fileData)
	{
		CsvHelper.CsvStreamReader reader = new CsvHelper.CsvStreamReader(fileData);
		
		reader.ReadHeaders();
		// The first record after the headers is read and discarded, so it never becomes a level.
		reader.ReadRecord();
		
		XpChart[] charts = new XpChart[reader.Headers.Count];
		for(int i = 1; i < reader.Headers.Count ; i++)
		{
			charts[i] = new XpChart(reader.Headers[i], 51, false);
		}
		while(reader.ReadRecord())
		{
			if(reader.Fields.Count == 0)
				continue;
			for(int i = 1; i < reader.Fields.Count; i++)
			{
				if (!string.IsNullOrEmpty(reader.Fields[i]))
				{
					// Blank cells are skipped, so a column can hold fewer levels than the table
					// has rows.
					charts[i].AddLevel(Convert.ToInt32(reader.Fields[i]));
				}
			}
		}
		for(int i = 1; i < reader.Headers.Count; i++)
		{
			_xpCharts.Add(charts[i].name, charts[i]);
		}
	}

}
