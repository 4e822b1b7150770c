/*
 * Empty message type that carries no data; its type alone is the signal.
 */
namespace Sydenor.Backend.User
{
    public class DoLogoutUserMessage { }
}
