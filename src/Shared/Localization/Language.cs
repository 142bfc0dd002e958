namespace Shared.Localization
{
    /// <summary>
    /// The languages of the translation table, one column each.
    /// </summary>
    public enum Language
    {
        English,
        French,
        German,
        Russian,
        Spanish,
        Italian,
        Portuguese
    }
}
