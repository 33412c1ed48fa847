using System.IO;
using UnityEngine;

namespace GoogleSheetService
{
    /// <summary>
    /// Where the sheets are read from: a folder holding one "&lt;sheet name&gt;.csv" file per
    /// sheet.
    /// </summary>
    public class GoogleSheetSettings
    {
        public string SheetsFolder = Path.Combine(Application.dataPath, "Data");
    }
}
