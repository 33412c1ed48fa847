using System.Collections;
using System.Collections.Generic;

namespace GoogleSheetService
{
    public interface IGoogleSheetService
    {
        /// <summary>
        /// One dictionary per data row, keyed by the header cells; every cell is a string, an
        /// empty cell included.
        /// </summary>
        IReadOnlyList<IDictionary> GetRows(string sheetName);
    }
}
