using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Object = System.Object;
using CsvHelper;

/// <summary>
/// Parse a CSV file and get the item from headers
/// </summary>
public class CSVImporter
{
    /// <summary>
    /// The importer owns this reader, so MoveNext, ParseRow, Parse and ParseDict all advance one
    /// shared position in the data.
    /// </summary>
    CsvStreamReader reader;

    /// <summary>
    /// Header mapping, this allow multiple columns to be located by header and index of subcolumn
    /// With package main.root.CID for this header:
    /// PACKAGE.MAIN.ROOT.CID                 
    /// This will give access to mapper["PACKAGE"][0] -> index MAIN column , mapper["PACKAGE.MAIN"][0] -> ROOT index column , and mapper["PACKAGE.MAIN.ROOT"][0] -> CID column
    /// </summary>
    private Dictionary<string, List<int>> mapper;

    // Cache row data
    private List<string> rowData;

    // src data
    private Object[] valueData;

    /// <summary>
    /// Create a new <see cref="CSVImporter"/>
    /// </summary>
    /// <param name="fileData"> Data to parse, this can come from any source as long it is parsable</param>
    /// <param name="hasNamFriendlyRow">first column of csv contains the names of the following columns, and it is ignored</param>
    /// <param name="hasMappingType">indicated if the second row of csv are the type of the columns </param>
    public CSVImporter(string fileData, bool hasNamFriendlyRow = true, bool hasMappingType = true)
    {
        // The header row is read first, then the optional type row. Column indexes come only from
        // the first row, so this order must hold.
        reader = new CsvStreamReader(fileData);
        reader.ReadHeaders();
        // rowData is the reader's own field list, not a copy. ReadRecord clears and refills that
        // same list, so every getter reads whatever record was read last.
        rowData = reader.Fields;
        // The mapping is built once from the header row, and later rows never change it.
        mapper = HeaderMapper(reader.Headers);
        // Skip comment header since the field type is already by the mapping
        if (hasMappingType) reader.ReadRecord();
    }

    /// <summary>
    /// Get the internal reader, this property has been send for the prupose to give the client a way to manage any error of the CSV parsing 
    /// </summary>
    public CsvStreamReader Reader
    {
        get { return reader; }
    }

    /// <summary>
    /// Move the reading row of internal <see cref="reader"/> by one element
    /// </summary>
    /// <returns>true if has rows left</returns>
    public bool MoveNext()
    {
        return reader.ReadRecord();
    }

    /// <summary>
    /// Move the internal <see cref="reader"/> to the next row and parse the information into a <see cref="CSVImport"/> object <see cref="T"/>
    /// </summary>
    /// <typeparam name="T"> type the <see cref="CSVImport"/> object that will hold the parsed data</typeparam>
    /// <returns>the parsed object if has move the internal <see cref="reader"/>, default value otherwise</returns>
    public T ParseRow<T>() where T : CSVImport, new()
    {
        // FromCSV runs only after ReadRecord succeeds, so its getters see the new row. With no row
        // left, no T is created.
        if (reader.ReadRecord())
        {
            var value = new T();
            // FromCSV reads the current row through this importer's getters. Calling MoveNext or
            // ParseRow from inside it would skip a row.
            value.FromCSV(this);
            return value;
        }

        return default(T);
    }

    /// <summary>
    /// Move the internal <see cref="reader"/> to the next row and parse the information into a <see cref="CSVImport"/> object <see cref="T"/>
    /// </summary>
    /// <typeparam name="T"> type the <see cref="CSVImport"/> object that will hold the parsed data</typeparam>
    /// <param name="value"> Public <see cref="T"/> to receive the parsed data.</param>
    /// <returns>true if has move the internal <see cref="reader"/>, false otherwise</returns>
    public bool ParseRow<T>(out T value) where T : CSVImport, new()
    {
        if (reader.ReadRecord())
        {
            value = new T();
            value.FromCSV(this);
            return true;
        }

        // Nothing valid to parse
        value = default(T);
        return false;
    }

    /// <summary>
    /// Parse the data into a <see cref="CSVImport"/> list by transforming each row into a <see cref="CSVImport"/> object <see cref="T"/>.
    /// The object <see cref="T"/> than hold only the values for the internal row.
    /// </summary>
    /// <typeparam name="T"> type the <see cref="CSVImport"/> object that will hold the parsed data</typeparam>
    /// <returns>A list of a custom object <see cref="T"/> that has <see cref="CSVImport"/>. If no data left to parse, empty list is returned </returns>
    public List<T> Parse<T>() where T : CSVImport, new()
    {
        var result = new List<T>();
        // Parsing starts from the current position, so rows already consumed by ParseRow or
        // MoveNext are not included. An exhausted reader yields an empty list.
        while (reader.ReadRecord())
        {
            var value = new T();
            value.FromCSV(this);
            result.Add(value);
        }

        return result;
    }

    /// <summary>
    /// Parse the data into a <see cref="CSVImport"/> and return a dictionary with the first column as key and the parsed data as value.
    /// A row than hold only the values for the internal row.
    /// </summary>
    /// <typeparam name="T"> type the <see cref="CSVImport"/> object that will hold the parsed data</typeparam>
    /// <returns></returns>
    public Dictionary<string, T> ParseDict<T>() where T : CSVImport, new()
    {
        var result = new Dictionary<string, T>();
        while (reader.ReadRecord())
        {
            var value = new T();
            value.FromCSV(this);
            // The key is taken from the first column after FromCSV has run. Dictionary.Add throws
            // ArgumentException on a repeated first-column value, and the rows parsed so far are
            // not returned.
            result.Add(rowData[0], value);
        }

        return result;
    }

    /// <summary>
    /// Get an int from internal <see cref="rowData"/>, The column is determine with the mapper, this hook the index of the first column found into the mapped list
    /// </summary>
    /// <param name="key">Columns to search</param>
    /// <param name="defaultValue"> Value to return if the column has not value for the row</param>
    /// <returns></returns>
    public int GetInt(string key, int defaultValue = 0)
    {
        // Throws KeyNotFoundException when no header or header prefix matches key. For a group key
        // such as "PACKAGE", the first column under that group is read.
        var mapping = mapper[key];
        return GetInt(mapping[0], defaultValue);
    }

    /// <summary>
    /// Get an float from internal <see cref="rowData"/>, The column is determine with the mapper, this hook the index of the first column found into the mapped list
    /// </summary>
    /// <param name="key">Columns to search</param>
    /// <returns></returns>
    public float GetFloat(string key)
    {
        var mapping = mapper[key];
        return GetFloat(mapping[0]);
    }

    /// <summary>
    /// Get a string from internal <see cref="rowData"/> and try to parse it into DateTime. The parse format use rigid culture.
    /// This will use multiple formats to try to guess the date. Formats used: dd/M/yyyy 
    /// </summary>
    /// <param name="key">Columns to search</param>
    /// <returns></returns>
    public DateTime GetDate(string key)
    {
        var mapping = mapper[key];
        return GetDate(mapping[0]);
    }

    /// <summary>
    /// Get a string from internal <see cref="rowData"/> and try to parse it into DateTime. The parse format use rigid culture.
    /// This will use multiple formats to try to guess the time. Formats used: yyyy/M/d HH:mm:ss, custom format can be added 
    /// </summary>
    /// <param name="key">Columns to search</param>
    /// <param name="format">format to use</param>
    /// <returns></returns>
    public DateTime GetTime(string key, string format = "yyyy/M/d HH:mm:ss")
    {
        var mapping = mapper[key];
        return GetTime(mapping[0], format);
    }

    /// <summary>
    /// Get an bool from internal <see cref="rowData"/>, The column is determine with the mapper, this hook the index of the first column found into the mapped list
    /// </summary>
    /// <param name="key">Columns to search</param>
    /// <returns></returns>
    public bool GetBool(string key)
    {
        var mapping = mapper[key];
        return GetBool(mapping[0]);
    }

    /// <summary>
    /// Get an string from internal <see cref="rowData"/>, The column is determine with the mapper, this hook the index of the first column found into the mapped list
    /// </summary>
    /// <param name="key">Columns to search</param>
    /// <returns></returns>
    public string GetString(string key)
    {
        var mapping = mapper[key];
        return GetString(mapping[0]);
    }

    /// <summary>
    /// Try to get an int from the cell selected with <see cref="key"/>.
    /// It will first search for the column that bind to the <see cref="key"/>. Since a csv can have columns with no headers or non-valid ones, if non a column is found 0 is returned. If the if a column is found
    /// it try to get a int from this column based on the first row selected, if no value is found 0 is returned.  
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public int TryGetInt(string key)
    {
        // Only a missing column is tolerated here. A present cell that int.Parse rejects still
        // throws FormatException.
        if (mapper.ContainsKey(key))
        {
            var mapping = mapper[key];
            return GetInt(mapping[0], 0);
        }

        return 0;
    }

    /// <summary>
    /// Try to get an float from the cell selected with <see cref="key"/>.
    /// It will first search for the column that bind to the <see cref="key"/>. Since a csv can have columns with no headers or non-valid ones, if non a column is found 0 is returned. If the if a column is found
    /// it try to get a float from this column based on the first row selected, if no value is found 0 is returned.  
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public float TryGetFloat(string key)
    {
        // Likewise, float.Parse failures still throw; only an absent column gives 0.
        if (mapper.ContainsKey(key))
        {
            var mapping = mapper[key];
            return GetFloat(mapping[0]);
        }

        return 0;
    }

    /// <summary>
    /// Try to get an string from the cell selected with <see cref="key"/> and parse it into DateTime.
    /// It will first search for the column that bind to the <see cref="key"/>. Since a csv can have columns with no headers or non-valid ones, if non a column is found DateTime.MinValue is returned. If the if a column is found
    /// it try to get a string from this column based on the first row selected, if no value is found DateTime.MinValue is returned.  
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public DateTime TryGetDate(string key)
    {
        if (mapper.ContainsKey(key))
        {
            var mapping = mapper[key];
            return GetDate(mapping[0]);
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// Try to get an bool from the cell selected with <see cref="key"/>.
    /// It will first search for the column that bind to the <see cref="key"/>. Since a csv can have columns with no headers or non-valid ones, if non a column is found false is returned. If the if a column is found
    /// it try to get a bool from this column based on the first row selected, if no value is found false is returned.  
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public bool TryGetBool(string key)
    {
        if (mapper.ContainsKey(key))
        {
            var mapping = mapper[key];
            return GetBool(mapping[0]);
        }

        return false;
    }

    /// <summary>
    /// Try to get an string from the cell selected with <see cref="key"/>.
    /// It will first search for the column that bind to the <see cref="key"/>. Since a csv can have columns with no headers or non-valid ones, if non a column is found null is returned. If the if a column is found
    /// it try to get a string from this column based on the first row selected, if no value is found null is returned.  
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public string TryGetString(string key)
    {
        if (mapper.ContainsKey(key))
        {
            var mapping = mapper[key];
            return GetString(mapping[0]);
        }

        return null;
    }

    /// <summary>
    /// Get an int from a <see cref="index"/> contain in <see cref="rowData"/>, the value will be parsed using the current culture info.
    /// </summary>
    /// <param name="index">index to get the value</param>
    /// <param name="defaultValue"> Value to return if the column has not value for the row</param>
    /// <returns></returns>
    public int GetInt(int index, int defaultValue = 0)
    {
        // A non-integer such as "1.5" throws FormatException, and a value beyond the int range
        // throws OverflowException.
        if (rowData[index] != null && rowData[index] != string.Empty)
        {
            return int.Parse(rowData[index]);
        }

        return defaultValue;
    }

    /// <summary>
    /// Get a float from a <see cref="index"/> contain in <see cref="rowData"/>, the value will be parsed using the invariant culture info.
    /// </summary>
    /// <param name="index">index to get the value</param>
    /// <returns></returns>
    public float GetFloat(int index)
    {
        if (rowData[index] != null && rowData[index] != string.Empty)
        {
            // The invariant culture is used, so the same file gives the same numbers on every
            // machine, whatever its decimal separator.
            return float.Parse(rowData[index], CultureInfo.InvariantCulture);
        }

        return 0.0f;
    }

    /// <summary>
    /// Get a string from a <see cref="index"/> contain in <see cref="rowData"/>, and try to valid it into DateTime. The parse format use rigid culture.
    /// This will use multiple formats to try to guess the date. Formats used: dd/M/yyyy 
    /// </summary>
    /// <param name="index">index to get the value</param>
    /// <returns></returns>
    public DateTime GetDate(int index)
    {
        if (rowData[index] != null && rowData[index] != string.Empty)
        {
            return DateTimeUtils.ParseDate(rowData[index], "dd/M/yyyy");
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// Get a string from a <see cref="index"/> contain in <see cref="rowData"/>, and try to valid it into DateTime. The parse format use rigid culture.
    /// This will use multiple formats to try to guess the time. Formats used: yyyy/M/d HH:mm:ss, custom format can be added 
    /// </summary>
    /// <param name="index">index to get the value</param>
    /// <param name="format">format to use</param>
    /// <returns></returns>
    public DateTime GetTime(int index, string format = "yyyy/M/d HH:mm:ss")
    {
        if (rowData[index] != null && rowData[index] != string.Empty)
        {
            return DateTimeUtils.ParseTime(rowData[index], format);
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// Return a bool based on a cell value.
    /// True is returned if cell is not empty.
    /// </summary>
    /// <param name="index">index to get the value</param>
    /// <returns></returns>
    public bool GetBool(int index)
    {
        // Any non-empty text counts as true, including "0", "false" and "no"; only an empty cell
        // is false.
        return rowData[index] != null && rowData[index] != string.Empty;
    }

    /// <summary>
    /// Get a string from a <see cref="index"/> contain in <see cref="rowData"/>
    /// </summary>
    /// <param name="index">index to get the value</param>
    /// <returns></returns>
    public string GetString(int index)
    {
        if (rowData[index] != null && rowData[index] != string.Empty)
        {
            // Empty cells come back as null, never as "", so TryGetString cannot tell an empty
            // cell from a missing column.
            return rowData[index];
        }

        return null;
    }

    /// <summary>
    /// Get an custom attribute from <see cref="index"/>  contain in <see cref="rowData"/>, the value will convert using the <see cref="convert"/> passed.
    /// </summary>
    /// <param name="index">index to get the value</param>
    /// <param name="convert">Function to convert the value</param>
    /// <returns></returns>
    public T GetAttribute<T>(int index, Func<string, T> convert)
    {
        if (rowData[index] != null && rowData[index] != string.Empty)
        {
            return convert(rowData[index]);
        }

        return default(T);
    }

    /// <summary>
    /// Get a list of <see cref="T"/> from a key mapped in <see cref="mapper"/>. Every cell found in the mapper is 
    /// than convert into custom value using the <see cref="convert"/> method.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="convert">Function to convert the value, this has to be new each time<see cref="T"/> is return</param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public List<T> GetList<T>(string key, Func<string, T> convert)
    {
        if (mapper.ContainsKey(key))
        {
            var mapping = mapper[key];
            // Null and empty cells are skipped, so list positions do not line up with subcolumns.
            // Cells "a", "", "c" give a list of two items.
            List<T> result = new List<T>(mapping.Count); //< Worst case don't realloc
            foreach (var map in mapping)
            {
                if (rowData[map] == null) continue;
                if (rowData[map].Length == 0) continue;
                result.Add(convert(rowData[map]));
            }
            return result;
        }

        return null;
    }

    /// <summary>
    /// Get a array of <see cref="T"/> from a key mapped in <see cref="mapper"/>. Every cell found in the mapper is 
    /// than convert into custom value using the <see cref="convert"/> method.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="convert">Function to convert the value, this has to be new each time<see cref="T"/> is return</param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T[] GetArray<T>(string key, Func<string, T> convert)
    {
        if (mapper.ContainsKey(key))
        {
            var mapping = mapper[key];
            // Skipped cells shift later values forward and leave default(T) at the end, while the
            // length is always mapping.Count. For int cells "4", "", "7" the result is {4, 7, 0}.
            T[] result = new T[mapping.Count]; //< Worst case don't realloc, some values can be null in the array return so the size is less or equal that the mapping size
            int count = 0;
            foreach (var map in mapping)
            {
                if (rowData[map] == null) continue;
                if (rowData[map].Length == 0) continue;

                result[count] = convert(rowData[map]);
                count++;
            }
            return result;
        }

        return null;
    }

    /// <summary>
    /// Get an int array from a key mapped in <see cref="mapper"/>
    /// </summary>
    /// <param name="key"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public int[] GetIntArray(string key, int defaultValue = 0)
    {
        if (mapper.ContainsKey(key))
        {
            var mapping = mapper[key];
            int[] result = new int[mapping.Count];
            int count = 0;
            foreach (var map in mapping)
            {
                // Unlike GetArray, every mapped column keeps its own slot, and an empty cell reads
                // as 0 there.
                result[count] = GetInt(map);
                count++;
            }
            return result;
        }

        return null;
    }

    /// <summary>
    /// Get directly the mapped fields associated witn the key. Key must cannot be null. If null, an exception is thrown
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public List<int> GetFields(string key)
    {
        try
        {
            // This returns the mapper's own list, so a caller that modifies it changes later
            // lookups for that key. A null key throws ArgumentNullException, which is not caught
            // here.
            return mapper[key];
        }
        catch (KeyNotFoundException)
        {
            DbgUtil.Error("Key " + key + " not found");
            // The bare throw rethrows the original exception with its stack trace after logging.
            throw;
        }
    }

    /// <summary>
    /// Get a Dictionary of <see cref="T"/> from a key mapped in <see cref="mapper"/>. Every cell found in the mapper is 
    /// than convert into custom value using the <see cref="convert"/> method.
    /// </summary>
    /// <param name="key">Key used to find what subcolumns to be get </param>
    /// <param name="convert">Function to convert the value, this has to be new each time<see cref="T"/> is return</param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public Dictionary<string, T> GetDictionary<T>(string key, Func<string, T> convert)
    {
        if (mapper.ContainsKey(key))
        {
            var mapping = mapper[key];
            var result = new Dictionary<string, T>(mapping.Count); //< Worst case don't realloc
            foreach (var map in mapping)
            {
                if (rowData[map] == null) continue;
                if (rowData[map].Length == 0) continue;

                var newKey = reader.Headers[map];
                // The key is the last dotted segment of the header, so "A.B.COST" gives "COST". A
                // header with no dot is used whole, since LastIndexOf returns -1 and -1 + 1 is 0.
                newKey = newKey.Substring(newKey.LastIndexOf('.') + 1);
                // Empty cells are skipped before this check. If the first column with a given leaf
                // name is empty, a later column with the same leaf name is taken instead.
                if (result.ContainsKey(newKey))
                {
                    Debug.LogWarning("Dictionary mapped values cannot contains list or duplicate keys. Using the first one only");
                    continue;
                }
                result.Add(newKey, convert(rowData[map]));
            }
            return result;
        }

        return null;
    }

    /// <summary>
    /// Get a Sorted List<string, T> of <see cref="T"/> from a key mapped in <see cref="mapper"/>. Every cell found in the mapper is 
    /// than convert into custom value using the <see cref="convert"/> method.
    /// </summary>
    /// <param name="key">Key used to find what subcolumns to be get</param>
    /// <param name="convert">Function to convert the value, this has to be new each time<see cref="T"/> is return</param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public SortedList<string, T> GetSortedList<T>(string key, Func<string, T> convert)
    {
        if (mapper.ContainsKey(key))
        {
            var mapping = mapper[key];
            // SortedList orders keys with the default string comparer, which is culture-sensitive
            // rather than ordinal.
            SortedList<string, T> result = new SortedList<string, T>(mapping.Count); //< Worst case don't realloc, some values can be null in the array return so the size is less or equal that the mapping size
            foreach (var map in mapping)
            {
                if (rowData[map] == null) continue;
                if (rowData[map].Length == 0) continue;

                var newKey = reader.Headers[map];
                newKey = newKey.Substring(newKey.LastIndexOf('.') + 1);
                if (result.ContainsKey(newKey))
                {
                    Debug.LogWarning("Dictionary mapped values cannot contains list or duplicate keys. Using the first one only");
                    continue;
                }
                result.Add(newKey, convert(rowData[map]));
            }
            return result;
        }

        return null;
    }

    /// <summary>
    /// Get a Credits based on a key from <see cref="mapper"/>. This assuming that the key as two subcolumns, and this hold both, coins and gems.
    /// The first subcolumn gives the coins and the second one the gems.
    /// </summary>
    /// <param name="key">Key that has both credits as subcolumns</param>
    /// <returns></returns>
    public VirtualCurrency.Credits GetPrice(string key)
    {
        var mapping = mapper[key];
        // Credits is a struct filled field by field. C# requires every field to be assigned before
        // the value is returned, so any field added to Credits must also be set here.
        VirtualCurrency.Credits credits;
        credits.coins = GetInt(mapping[0]);
        // The key needs at least two columns, coins first in column order; a group with one column
        // throws ArgumentOutOfRangeException.
        credits.gems = GetInt(mapping[1]);
        return credits;
    }

    //  Extract Header from the specified dictionaries...
    //  CBT_GAME_SETTINGS---IN_GAME_PURCHASES------IN_GAME_IAP------PACKAGE------POPULAR------COINS------CID
    //                                                                                                   QUANTITY
    //                                                                                                   COST
    //                                                                       RECOMMENDED----COINS------CID
    //                                                                                                   QUANTITY
    //                                                                                                   COST
    //                                                                       LUCRATIVE------COINS------CID
    //                                                                                                   QUANTITY
    //                                                                                                   COST
    //                                                                       BEST-VALUE-----COINS------CID
    //                                                                                                   QUANTITY
    //                                                                                                   COST
    //                                                                       LOW-COST-------COINS------CID
    //                                                                                                   QUANTITY
    //                                                                                                   COST
    //                                                                       MEGA-VALUE-----COINS------CID
    //                                                                                                   QUANTITY
    //                                                                                                   COST
    //                                                  BUCKS--------GEMS------CID
    //                                                                     QUANTITY
    //                                                                     COST
    //                            IN_GAME_AD_URLS---------NO_ADS------IOS
    //  The expected result is:..
    //  CBT_GAME_SETTINGS
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.POPULAR
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.POPULAR.COINS
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.POPULAR.COINS.CID
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.POPULAR.COINS.QUANTITY
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.POPULAR.COINS.COST
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.RECOMMENDED.COINS.CID
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.RECOMMENDED.COINS.QUANTITY
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.RECOMMENDED.COINS.COST
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.LUCRATIVE.COINS.CID
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.LUCRATIVE.COINS.QUANTITY
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.LUCRATIVE.COINS.COST
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.BEST-VALUE.COINS.CID
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.BEST-VALUE.COINS.QUANTITY
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.BEST-VALUE.COINS.COST
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.LOW-COST.COINS.CID
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.LOW-COST.COINS.QUANTITY
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.LOW-COST.COINS.COST
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.MEGA-VALUE.COINS.CID
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.PACKAGE.MEGA-VALUE.COINS.QUANTITY
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.BUCKS.GEMS.CID
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.BUCKS.GEMS.QUANTITY
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_IAP.BUCKS.GEMS.COST
    //  CBT_GAME_SETTINGS.IN_GAME_PURCHASES.IN_GAME_AD_URLS.NO_ADS.IOS

    private Dictionary<string, List<int>> HeaderMapper(List<string> header)
    {
        // The max size of the header->index map, assumes is two times the size of the header list, so there is no realloc at worst case.
        var size = header.Count * 2;
        // header.Count * 2 is only a starting capacity. Deeply nested headers create more keys,
        // and the dictionary grows past it.
        var result = new Dictionary<string, List<int>>(size);
        for (var i = 0; i < header.Count; ++i)
        {
            // Every proper dotted prefix of a header, plus the header itself, maps to the column
            // index. For "P.M.CID" at 0 and "P.M.QTY" at 1, "P" and "P.M" map to [0, 1], "P.M.CID"
            // to [0] and "P.M.QTY" to [1].
            var names = header[i].Split('.');
            var key = names[0];
            // The loop runs once per proper prefix. A header with no dot skips it and is mapped
            // only under its own name.
            for (var j = 0; j < names.Length - 1; j++)
            {
                if (!result.ContainsKey(key))
                {
                    result[key] = new List<int>();
                }
                // Indexes are appended in column order, so mapping[0] is the leftmost column under
                // a prefix. Repeated headers collect all their indexes under one key.
                result[key].Add(i);
                // The next prefix is built only after the current one is recorded, which leaves
                // the full header for the step below.
                key += '.' + names[j + 1];
            }

            if (!result.ContainsKey(header[i]))
            {
                result[header[i]] = new List<int>();
            }
            result[header[i]].Add(i);
        }

        return result;
    }
}
