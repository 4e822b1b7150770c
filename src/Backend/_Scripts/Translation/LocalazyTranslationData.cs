/*
 * Pairs a translation file name with the list of locale entries it contains.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Sydenor.Translation
{
    [UsedImplicitly]
    public class LocalazyTranslationData
    {
        public string             FileName { get; set; }
        public List<LocalazyLocaleData> Locales  { get; set; }
    }
}
