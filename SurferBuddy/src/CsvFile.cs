/*
 * Reads and writes a text file of delimiter-separated lines, one string array per line, with no
 * handling of quotes or escaped delimiters. Load splits each line on the delimiter property; Save
 * rewrites the whole file, Append adds one line, and Create makes an empty file or appends a
 * header line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SurferBuddy
{
    public class CsvFile
    {
        public string filepath { get; set; }
        public char delimiter { get; set; } = ',';
        public CsvFile(string filepath, char delimiter = ',')
        {
            this.filepath = filepath;
            this.delimiter = delimiter;
        }

        public bool IsExist()
        {
            return File.Exists(filepath);
        }

        /// <summary>
        /// Without headers, opening for append creates the file if it is absent and leaves an
        /// existing one untouched; with headers the line is appended, so on an existing file it
        /// lands at the end.
        /// </summary>
        public void Create(string[] headers = null)
        {
            if (headers == null)
            {
                File.AppendText(filepath).Dispose();
                return;
            }
            Append(headers, delimiter);
        }

        /// <summary>
        /// A missing file is reported in a message box; then, with forceCreate, an empty file is
        /// made and an empty list returned, otherwise null. Example: the line "a,b,,c" gives four
        /// cells, the third empty.
        /// </summary>
        public List<String[]> Load(bool forceCreate = false)
        {
            if (!IsExist())
            {
                System.Windows.Forms.MessageBox.Show($"{filepath} doesn't exist");
                if (forceCreate)
                {
                    Create();
                }
                else
                {
                    return null;
                }
            }
            string[] lines = File.ReadAllLines(filepath);
            List<string[]> csvList = new List<string[]>();
            foreach(var line in lines)
            {
                var cells = line.Split(delimiter);
                csvList.Add(cells);
            }
            return csvList;
        }

        /// <summary>
        /// Overwrites the file, joining each row with the delimiter parameter rather than the
        /// property, and defaulting to a comma.
        /// </summary>
        public void Save(List<string[]> elements, char delimiter = ',')
        {
            using (StreamWriter sw = File.CreateText(filepath))
            {
                foreach (var e in elements)
                {
                    sw.WriteLine(string.Join(delimiter.ToString(), e));
                }
            }
        }

        /// <summary>
        /// Joins the elements with the given delimiter into one line; for example, {"x","y"} with
        /// ';' writes x;y.
        /// </summary>
        public void Append(string[] elements, char delimiter = ',')
        {
            using (StreamWriter sw = File.AppendText(filepath))
            {
                StringBuilder sb = new StringBuilder();
                bool first = true;
                foreach (var e in elements)
                {
                    if (first)
                    {
                        sb.Append(e);
                        first = false;
                    }
                    else
                    {
                        sb.Append($"{delimiter}{e}");
                    }
                }
                sw.WriteLine(sb.ToString());
            }
        }
    }
}
