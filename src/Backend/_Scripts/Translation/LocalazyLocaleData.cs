/*
 * Holds one locale's entry in the translation data: its two-letter code, its language name and its
 * key-to-text map.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Sydenor.Translation
{
    [UsedImplicitly]
    public class LocalazyLocaleData
    {
        public string              TwoLetterCodeIso { get; set; }
        public string              LangName         { get; set; }
        public Dictionary<string, string> Content          { get; set; }
    }
}
