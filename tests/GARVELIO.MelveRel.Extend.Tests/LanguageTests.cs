/*
 * Writes a glossary to Configer beside the test binaries and switches the term singleton between
 * languages. It checks how fixed Chinese words come out in each language, then deletes the file
 * and switches back to Chinese.
 */
using GARVELIO.MelveRel.Language;
using Xunit;

namespace GARVELIO.MelveRel.Extend.Tests;

public class LanguageTests
{
    [Fact]
    public void Fixed_words_are_shown_in_English_from_the_glossary_and_kept_as_written_in_Chinese()
    {
        var dir = Path.Combine(AppContext.BaseDirectory, "Configer");
        Directory.CreateDirectory(dir);
        var file = Path.Combine(dir, "TermView.xml");
        File.WriteAllText(file,
            "<TermView><StereotypeTerm Id=\"st1\" Chinese=\"模块\" English=\"block\" />" +
            "<Term Chinese=\"只读\" English=\"readOnly\" /></TermView>");
        var service = TermViewCacheService.Instance();
        try
        {
            service.ResetLanguage(Language.Language.EN);
            Assert.Equal("readOnly", "只读".ToLanguageString());
            // A word absent from the glossary comes back unchanged.
            Assert.Equal("联合", "联合".ToLanguageString());
            // Stereotype terms still keep their Chinese text after switching to English.
            Assert.Equal("模块", service.TermView.StereotypeTerms.Single(o => o.Id == "st1").Chinese);

            service.ResetLanguage(Language.Language.MODEL);
            // MODEL keeps words as written.
            Assert.Equal("只读", "只读".ToLanguageString());
        }
        finally
        {
            File.Delete(file);
            service.ResetLanguage(Language.Language.Chinese);
        }
        // With the file deleted and the language reset, no terms remain.
        Assert.Empty(service.TermView.Terms);
    }
}
