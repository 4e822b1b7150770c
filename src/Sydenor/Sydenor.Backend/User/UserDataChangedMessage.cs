/*
 * Carries a UserData reference that only the constructor sets; it is read-only afterwards.
 */
namespace Sydenor.Backend.User
{
    public class UserDataChangedMessage
    {
        public UserData Data { get; private set; }

        public UserDataChangedMessage(UserData data)
        {
            Data = data;
        }
    }
}
