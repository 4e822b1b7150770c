/*
 * Empty message class that carries no data, so its type alone is the signal.
 */
namespace Sydenor.Translation
{
    public class TranslationsUpdateFinishedMessage
    {

    }
}
