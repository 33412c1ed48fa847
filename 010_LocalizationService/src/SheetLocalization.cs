using System.Collections;
using System.Collections.Generic;
using GoogleSheetService;

namespace LocalizationService
{
    /// <summary>
    /// Texts from the "Localization" sheet: column Key, then one column per Language.
    /// </summary>
    public class SheetLocalization : ILocalization
    {
        private const string SheetName = "Localization";
        private const string KeyColumn = "Key";

        private readonly Dictionary<string, IDictionary> _rows = new Dictionary<string, IDictionary>();
        private Language _language = Language.English;

        public SheetLocalization(IGoogleSheetService sheets)
        {
            foreach (var row in sheets.GetRows(SheetName))
            {
                _rows[(string) row[KeyColumn]] = row;
            }
        }

        public string Get(string key)
        {
            var column = _language.ToString();
            if (_rows.TryGetValue(key, out var row) && row.Contains(column) && !string.IsNullOrEmpty((string) row[column]))
            {
                return (string) row[column];
            }
            return key;
        }

        /// <summary>
        /// Only stores the choice; it applies to the next Get.
        /// </summary>
        public void SetLanguage(Language language)
        {
            _language = language;
        }
    }
}
