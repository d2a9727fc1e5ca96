// Stand-in for the LumenWorks CSV reader, which no package registry serves: only the members the
// engine calls, written from its callers (Parameters, TextFileHelper, CreatorPack).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    public enum ValueTrimmingOptions
    {
        None
    }

    /// <summary>
    /// Reads records of delimited fields; values are never trimmed (ValueTrimmingOptions.None).
    /// Quoted fields may hold the delimiter, newlines and the
    /// escaped quote; lines starting with the comment character and empty lines are skipped.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private readonly TextReader reader;
        private readonly char delimiter;
        private readonly char quote;
        private readonly char escape;
        private readonly char comment;
        private readonly string[] headers;
        private List<string> record = new List<string>();

        /// <summary>
        /// The trimmingOptions argument is ignored in this stub, and its enum declares only None,
        /// while LumenWorks also defines UnquotedOnly, QuotedOnly and All.
        /// </summary>
        public CsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment,
            ValueTrimmingOptions trimmingOptions)
        {
            this.reader = reader;
            this.delimiter = delimiter;
            this.quote = quote;
            this.escape = escape;
            this.comment = comment;
            if (hasHeaders && ReadNextRecord())
            {
                headers = record.ToArray();
                record = new List<string>();
            }
            else
            {
                headers = new string[0];
            }
        }

        /// <summary>
        /// Without headers this stub gives 0, unlike LumenWorks, which takes the field count from
        /// the first record.
        /// </summary>
        public int FieldCount => headers.Length;

        public string[] GetFieldHeaders()
        {
            return (string[]) headers.Clone();
        }

        public string this[int field]
        {
            get
            {
                if (field < 0 || field >= Math.Max(FieldCount, record.Count))
                    throw new ArgumentOutOfRangeException(nameof(field));
                return field < record.Count ? record[field] : "";
            }
        }

        public bool ReadNextRecord()
        {
            string line;
            do
            {
                line = reader.ReadLine();
                if (line == null)
                    return false;
            } while (line.Length == 0 || line[0] == comment);

            record = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; ; ++i)
            {
                if (i == line.Length)
                {
                    if (!quoted)
                        break;
                    // A quoted field goes on over the line break.
                    line = reader.ReadLine();
                    if (line == null)
                        throw new InvalidDataException("A quoted field is not closed.");
                    field.Append('\n');
                    i = -1;
                    continue;
                }
                char c = line[i];
                if (quoted)
                {
                    if (c == escape && i + 1 < line.Length && line[i + 1] == quote)
                    {
                        field.Append(quote);
                        ++i;
                    }
                    else if (c == quote)
                        quoted = false;
                    else
                        field.Append(c);
                }
                else if (c == quote && field.Length == 0)
                {
                    quoted = true;
                }
                else if (c == delimiter)
                {
                    record.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            record.Add(field.ToString());
            return true;
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
