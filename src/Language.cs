/// <summary>
/// Stored by number in the "Language" preference; the name is the translation file under
/// DB/Translations.
/// </summary>
public enum Language
{
    en,
    ru,
    zhT,
    zhS,
    de,
    esEU,
    fr,
    ptEU,
    ja,
    ko,
    tr,
    th
}
