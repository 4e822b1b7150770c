/*
 * Tracks the supported languages, whose first entry is the default, along with the current
 * language, and owns every bundle created through Add. Add hands each new bundle the current Lang
 * as it stands. SetLang resolves the requested language and pushes it to all registered bundles,
 * passing null when it equals the default so those bundles read only their default tables. The
 * long-name properties return native culture names with the first letter upper-cased.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using Sydenor.Backend.Storage;

namespace Sydenor.Translation {
  public class I18nManager {
    private List<I18nBundle> bundles = new List<I18nBundle>();
    private readonly IStorageManager  storageManager;

    /// <summary>
    /// The storage manager is taken from the IoC container once here and passed to every bundle
    /// made by Add.
    /// </summary>
    public I18nManager(params string[] langs) {
      SupportedLangs = langs ?? throw new System.ArgumentNullException(nameof(langs));
      if (langs.Length == 0)
        throw new System.ArgumentException("Input supported languages array can not be empty", nameof(langs));
      // The first supported language becomes both the default and the initial current language.
      DefaultLang = langs.Length == 0 ? null : langs[0];
      Lang        = DefaultLang;
      storageManager = IoC.Get<IStorageManager>();
    }

    public string[] SupportedLangs { get; }

    /// <summary>
    /// Builds a new array on each call; for example, tag "es" has native name "español", which
    /// becomes "Español".
    /// </summary>
    public string[] SupportedLangLongs {
      get {
        int      count = SupportedLangs.Length;
        string[] ll    = new string[count];
        for (int i = 0; i < count; i++) {
          string langName = CultureInfo.GetCultureInfoByIetfLanguageTag(SupportedLangs[i]).NativeName;
          langName = langName.Substring(0, 1).ToUpper() + langName.Substring(1);
          ll[i]    = langName;
        }

        return ll;
      }
    }

    public string DefaultLang { get; }

    public string DefaultLangLong {
      get {
        string langName = CultureInfo.GetCultureInfoByIetfLanguageTag(DefaultLang).NativeName;
        langName = langName.Substring(0, 1).ToUpper() + langName.Substring(1);
        return langName;
      }
    }

    public string Lang { get; private set; }

    public string LangLong {
      get {
        string langName = CultureInfo.GetCultureInfoByIetfLanguageTag(Lang).NativeName;
        langName = langName.Substring(0, 1).ToUpper() + langName.Substring(1);
        return langName;
      }
    }

    /// <summary>
    /// With no argument, CallerMemberName makes the calling member's name the bundle name. The
    /// bundle is kept in the list so later SetLang calls reach it.
    /// </summary>
    public I18nBundle Add([CallerMemberName] string name = null) {
      if (string.IsNullOrEmpty(name)) throw new System.ArgumentNullException(nameof(name));
      I18nBundle bundle = new I18nBundle(name, Lang, storageManager);
      bundles.Add(bundle);
      return bundle;
    }

    /// <summary>
    /// An unsupported or null lang falls back to the system language if that is supported, and
    /// otherwise to the default. For example, with SupportedLangs {"en","de"} and system language
    /// "de", SetLang("fr") selects "de".
    /// </summary>
    public void SetLang(string lang) {
      if(!SupportedLangs.Contains(lang)) lang = null;
      if (lang == null) {
        string systemLang = I18nUtils.GetSystemLanguageIso();
        lang = SupportedLangs.Contains(systemLang) ? systemLang : DefaultLang;
      }

      Lang = lang ?? DefaultLang;
      foreach (I18nBundle bundle in bundles) {
        // The default language is sent as null, so those bundles skip a separate language table
        // and use only the root defaults.
        bundle.SetLang(Lang == DefaultLang ? null : Lang);
      }
    }
  }
}
