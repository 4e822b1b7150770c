// Stand-in for I18nPortable (SelectTrainerBrandScreenController imports it; the project translates with its own I18n).
// No locale is loaded: a translation is its key.
namespace I18nPortable
{
    public sealed class I18N
    {
        public static I18N Current { get; } = new I18N();

        public string Locale { get; set; } = "en";

        public string Translate(string key) => key;
    }
}
