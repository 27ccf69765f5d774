/*
 * Checks that MLanguage.CurrentLang follows the thread's culture until it is set, and that
 * GetString reads the chosen language's table. CurrentLang is static, so each test sets it back to
 * null in finally to keep other tests unaffected.
 */
using System.Globalization;
using System.Threading;
using MLang;
using Xunit;

public class MLanguageTests
{
    [Fact]
    public void CurrentLangFollowsTheThreadCultureUntilSet()
    {
        var culture = Thread.CurrentThread.CurrentCulture;
        try
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-TW");
            Assert.Equal("zh-TW", MLanguage.CurrentLang);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            // fr-FR is not one of the three supported languages, so the getter falls back to
            // en-US.
            Assert.Equal("en-US", MLanguage.CurrentLang);

            MLanguage.CurrentLang = "zh-CN";
            Assert.Equal("zh-CN", MLanguage.CurrentLang);
        }
        finally
        {
            // Setting null makes the getter follow the thread culture again.
            MLanguage.CurrentLang = null;
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void GetStringGivesEachLanguagesOwnText()
    {
        try
        {
            MLanguage.CurrentLang = "zh-CN";
            Assert.Equal("导入", MLanguage.GetString("s0002"));
            MLanguage.CurrentLang = "zh-TW";
            Assert.Equal("匯入", MLanguage.GetString("s0002"));
            MLanguage.CurrentLang = "en-US";
            Assert.Equal("Import", MLanguage.GetString("s0002"));
        }
        finally
        {
            MLanguage.CurrentLang = null;
        }
    }
}
