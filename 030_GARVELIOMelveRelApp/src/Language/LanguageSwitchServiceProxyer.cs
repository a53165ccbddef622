namespace GARVELIO.MelveRel.Language
{
    /// <summary>
    /// Switches the language the studio shows its texts in at start: the glossary
    /// (Configer\TermView.xml) is read again for the chosen language.
    /// </summary>
    public class LanguageSwitchServiceProxyer
    {
        private LanguageSwitchServiceProxyer() { }

        public static void LoadLanguageFile(Language language)
        {
            TermViewCacheService.Instance().ResetLanguage(language);
        }
    }
}
