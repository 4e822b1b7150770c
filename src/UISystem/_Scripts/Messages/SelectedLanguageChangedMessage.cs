/*
 * Message carrying the newly selected language code as a read-only property.
 */
namespace Sydenor.Translation
{
    public class SelectedLanguageChangedMessage
    {
        public SelectedLanguageChangedMessage(string lang)
        {
            SelectedLanguage = lang;
        }

        public string SelectedLanguage { get; }
    }
}
