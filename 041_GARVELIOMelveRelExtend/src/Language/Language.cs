namespace GARVELIO.MelveRel.Language
{
    /// <summary>
    /// The languages the program shows text in. Chinese and English are the interface languages
    /// chosen at start; MODEL and EN are the two model-text settings of the menu ("中文显示" and
    /// "英文显示"), MODEL being the Chinese one.
    /// </summary>
    public enum Language
    {
        Chinese,
        English,
        MODEL,
        EN
    }
}
