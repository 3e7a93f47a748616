using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace CsvHelper
{
    /// <summary>
    /// Reads semicolon separated records from a text source, one record at a time
    /// </summary>
    public class CsvStreamReader : IDisposable
    {
        private const string sep = "\"\n\r";

        private TextReader mReader;
        private List<string> headers;
        private List<string> fields;
        private StringBuilder buffer;

        /// <summary>
        /// Create a reader over the given csv text
        /// </summary>
        /// <param name="data">csv text to parse</param>
        public CsvStreamReader(string data)
        {
            mReader = new StringReader(data);
            headers = new List<string>(30);
            fields = new List<string>(30);
            buffer = new StringBuilder(2048);
        }

        /// <summary>
        /// Create a reader over the given stream
        /// </summary>
        /// <param name="inputStream">stream holding the csv data</param>
        public CsvStreamReader(Stream inputStream)
        {
            mReader = new StreamReader(inputStream);
            headers = new List<string>(30);
            fields = new List<string>(30);
            buffer = new StringBuilder(2048);
        }

        /// <summary>
        /// Read the first record as the headers, only if no headers were read yet
        /// </summary>
        public void ReadHeaders()
        {
            // Only the first call consumes a record. Afterwards Fields is emptied, so rowData
            // holds nothing until the next ReadRecord.
            if (headers.Count == 0)
            {
                ReadRecord();
                headers.AddRange(fields);
                fields.Clear();
            }
        }

        /// <summary>
        /// Fields of the last record read
        /// </summary>
        public List<string> Fields
        {
            get { return fields; }
        }

        /// <summary>
        /// Header names of the csv
        /// </summary>
        public List<string> Headers
        {
            get { return headers; }
        }

        public void Dispose()
        {
            mReader.Dispose();
            headers = null;
            fields = null;
        }

        /// <summary>
        /// Read the next record into <see cref="Fields"/>. Line breaks inside quotes are kept as "\n".
        /// </summary>
        /// <returns>true if the record has any field</returns>
        public bool ReadRecord()
        {
            bool inQuotes = false;
            int read;
            // Fields is cleared and refilled in place, never replaced, which is what lets
            // CSVImporter keep a reference to it.
            fields.Clear();
            while ((read = mReader.Read()) != -1)
            {
                char c = (char)read;
                if (c == '"')
                {
                    // Quote characters are dropped and only toggle quoting, so ";" and line breaks
                    // inside quotes stay in the field. A doubled quote yields no quote character.
                    inQuotes = !inQuotes;
                }
                else if (inQuotes)
                {
                    if (c != '\n' && c != '\r')
                    {
                        buffer.Append(c);
                    }
                    else if (c == '\n')
                    {
                        // Inside quotes, "\r" is dropped and "\n" becomes the two characters
                        // backslash and n, keeping the record on one line.
                        buffer.Append("\\n");
                    }
                }
                else
                {
                    if (c == '\n' || c == '\r')
                    {
                        // Skip any following line break characters
                        read = mReader.Peek();
                        // Consecutive line breaks are swallowed, so "\r\n" and blank lines never
                        // produce empty records.
                        while (read == '\r' || read == '\n')
                        {
                            mReader.Read();
                            read = mReader.Peek();
                        }
                        fields.Add(buffer.ToString());
                        buffer.Length = 0;
                        break;
                    }

                    if (c == ';')
                    {
                        fields.Add(buffer.ToString());
                        buffer.Length = 0;
                    }
                    else
                    {
                        buffer.Append(c);
                    }
                }
            }

            // Last record without a trailing line break
            if (buffer.Length > 0)
            {
                // A record ending in ";" at the end of the data gets no trailing empty field,
                // while the same record followed by a line break does. Field counts can therefore
                // differ from the header count.
                fields.Add(buffer.ToString());
                buffer.Length = 0;
            }

            // After the last line break nothing is left, so the next call returns false with
            // Fields empty.
            return fields.Count > 0;
        }
    }
}
