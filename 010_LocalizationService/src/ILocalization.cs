namespace LocalizationService
{
    public interface ILocalization
    {
        /// <summary>
        /// The text of the key in the chosen language; a key without such a text gives the key
        /// itself, so callers that split or replace inside the text still get a string.
        /// </summary>
        string Get(string key);

        void SetLanguage(Language language);
    }
}
