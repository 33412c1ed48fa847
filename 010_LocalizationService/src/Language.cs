namespace LocalizationService
{
    /// <summary>
    /// A value's name is its column in the localization sheet.
    /// </summary>
    public enum Language
    {
        English,
        RUS
    }
}
