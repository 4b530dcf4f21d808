// Stand-in for I2 Localization (I2.Loc): ScriptLocalization.Get reads the terms file that ships in
// Resources (I2Languages.txt: UTF-8 TSV, first row "Key<TAB>English<TAB>...", one row per term, the
// two characters \n standing for a newline) in English. A term the file does not translate comes
// back as the term itself. No language is switched, so OnLocalizeEvent is never raised.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static string currentLanguage = "English";

        public static event Action OnLocalizeEvent;

        static Dictionary<string, string[]> terms;
        static List<string> languages;

        internal static string GetTranslation(string Term)
        {
            if (terms == null)
            {
                TextAsset source = Resources.Load<TextAsset>("I2Languages");
                if (source == null)
                {
                    return Term;
                }
                Parse(source.text);
            }

            string[] row;
            int column = languages.IndexOf(currentLanguage);
            if (column < 0 || !terms.TryGetValue(Term, out row) || column >= row.Length || row[column] == string.Empty)
            {
                return Term;
            }
            return row[column];
        }

        static void Parse(string text)
        {
            terms = new Dictionary<string, string[]>();
            string[] lines = text.Replace("\r", string.Empty).Split('\n');
            languages = new List<string>(lines[0].Split('\t'));
            for (int i = 1; i < lines.Length; i++)
            {
                string[] row = lines[i].Replace("\\n", "\n").Split('\t');
                if (row[0] != string.Empty)
                {
                    terms[row[0]] = row;
                }
            }
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTranslation(Term);
        }
    }
}
