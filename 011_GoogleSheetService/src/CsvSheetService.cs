/*
 * Turns a sheet's CSV file into rows. ReadLines splits the whole text into lines of cells, and
 * GetRows pairs each line after the first with the header cells by position. The file is read
 * again on every call; nothing is cached.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GoogleSheetService
{
    /// <summary>
    /// Reads a sheet from its CSV file: the first line is the header, cells are separated by ','
    /// and a cell holding ',', '"' or a line break is quoted, with '"' doubled inside.
    /// </summary>
    public class CsvSheetService : IGoogleSheetService
    {
        private readonly GoogleSheetSettings _settings;

        public CsvSheetService(GoogleSheetSettings settings)
        {
            _settings = settings;
        }

        public IReadOnlyList<IDictionary> GetRows(string sheetName)
        {
            // The path is the settings folder plus the sheet name and ".csv"; File.ReadAllText
            // throws when that file does not exist.
            var lines = ReadLines(File.ReadAllText(Path.Combine(_settings.SheetsFolder, sheetName + ".csv")));
            // An empty or all-blank file gives no lines, so taking the header throws.
            var header = lines[0];
            var rows = new List<IDictionary>();
            for (var index = 1; index < lines.Count; index++)
            {
                var row = new Dictionary<string, string>();
                for (var column = 0; column < header.Count; column++)
                {
                    // A short line gets empty strings for its missing cells, and cells beyond the
                    // header are dropped: with header Key,English,RUS the line "hi,Hello" gives
                    // RUS "". A repeated header name keeps the later column.
                    row[header[column]] = column < lines[index].Count ? lines[index][column] : string.Empty;
                }
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Blank lines are skipped.
        /// </summary>
        private static List<List<string>> ReadLines(string text)
        {
            var lines = new List<List<string>>();
            var line = new List<string>();
            var cell = new StringBuilder();
            var quoted = false;
            var lineHasText = false;
            for (var index = 0; index < text.Length; index++)
            {
                var c = text[index];
                // Inside quotes, ',' and line breaks stay in the cell. A doubled quote gives one
                // '"' and skips the second; a single quote closes the quoting.
                if (quoted)
                {
                    if (c != '"')
                    {
                        cell.Append(c);
                    }
                    else if (index + 1 < text.Length && text[index + 1] == '"')
                    {
                        cell.Append('"');
                        index++;
                    }
                    else
                    {
                        quoted = false;
                    }
                    continue;
                }

                switch (c)
                {
                    case '"':
                        // A quote opens quoting anywhere in a cell, not only at its start, so
                        // a"b"c reads as abc.
                        quoted = true;
                        lineHasText = true;
                        break;
                    case ',':
                        line.Add(cell.ToString());
                        cell.Clear();
                        lineHasText = true;
                        break;
                    // '\r' is dropped outside quotes, so CRLF endings read like LF.
                    case '\r':
                        break;
                    case '\n':
                        EndLine();
                        break;
                    default:
                        cell.Append(c);
                        lineHasText = true;
                        break;
                }
            }
            // Closes the last line, which has no '\n' after it. A file ending in a newline leaves
            // an empty line here, and that line is skipped.
            EndLine();
            return lines;

            void EndLine()
            {
                line.Add(cell.ToString());
                cell.Clear();
                // A line of only '\r' has no text and is skipped, but a lone ',' gives a row of
                // two empty cells.
                if (lineHasText)
                {
                    lines.Add(line);
                }
                // A new list is needed because the old one may now be held in lines.
                line = new List<string>();
                lineHasText = false;
            }
        }
    }
}
