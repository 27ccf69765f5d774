using System;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace MLang
{
    /// <summary>
    /// The program's texts in Simplified Chinese, Traditional Chinese and English: one string
    /// table a language, Lang/zh-CN.resx, Lang/zh-TW.resx and Lang/en-US.resx in this assembly.
    /// </summary>
    public static class MLanguage
    {
        static readonly string[] languages = { "zh-CN", "zh-TW", "en-US" };
        static string currentLang;

        /// <summary>
        /// Until set, the current thread's culture when it is one of the three, else en-US.
        /// </summary>
        public static string CurrentLang
        {
            get
            {
                if (currentLang != null)
                    return currentLang;
                string culture = Thread.CurrentThread.CurrentCulture.Name;
                return Array.IndexOf(languages, culture) >= 0 ? culture : "en-US";
            }
            set { currentLang = value; }
        }

        public static string GetString(string key)
        {
            var table = new ResourceManager("Guider.Lang." + CurrentLang, typeof(MLanguage).Assembly);
            return table.GetString(key, CultureInfo.InvariantCulture);
        }
    }
}
