namespace GARVELIO.MelveRel.Language
{
    /// <summary>
    /// Turns the program's fixed Chinese words into the language texts are shown in.
    /// </summary>
    public static class LanguageDic
    {
        /// <summary>
        /// The word itself while Chinese is shown; otherwise its English form from the glossary,
        /// or the word itself when the glossary has none. Example: "只读" gives "readOnly" in
        /// English when the glossary lists that pair.
        /// </summary>
        public static string ToLanguageString(this string text)
        {
            var service = TermViewCacheService.Instance();
            if (string.IsNullOrEmpty(text) || service.IsChinese)
            {
                return text;
            }
            var term = service.TermView.Terms.Find(o => o.Chinese == text);
            return string.IsNullOrEmpty(term?.English) ? text : term.English;
        }

        /// <summary>
        /// A compartment name (e.g. "属性") as shown in the current language, like any fixed word.
        /// </summary>
        public static string ToCompartmentString(string compartName)
        {
            return compartName.ToLanguageString();
        }
    }
}
