/*
 * Holds the translation error-log hook and the system language lookup. GetSystemLanguageIso
 * prefers AppConfig.SystemLang. Otherwise it finds the first culture whose English name equals the
 * Unity SystemLanguage enum name and returns that culture's two-letter code, or null if none
 * matches; for example, German gives "de".
 */
using System;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Translation {
  public static class I18nUtils {
    private static readonly NLogger log = SydenorLogger.GetLogger();

    public static string GetSystemLanguageIso() {
      return AppConfig.SystemLang ?? GetLanguageIso(Application.systemLanguage);
    }

    private static string GetLanguageIso(SystemLanguage language) {
      string              name     = Enum.GetName(typeof(SystemLanguage), language);
      System.Globalization.CultureInfo[] cultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);
      return cultures.FirstOrDefault(x => x.EnglishName == name)?.TwoLetterISOLanguageName;
    }

    /// <summary>
    /// Replaces LogError with one bound to a logger for the I18n type; until this runs, LogError
    /// writes to the class-level logger.
    /// </summary>
    public static void Init() {
      NLogger log = SydenorLogger.GetLogger(typeof(I18n));
      LogError = s => log.Error(s);
    }

    public static Action<string> LogError = s => log.Error(s);
  }
}
