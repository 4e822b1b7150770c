/*
 * A single-method interface for starting Firebase authentication.
 */
namespace Sydenor.Backend.Firebase
{
    public interface IFirebaseAuthAdapter
    {
        void InitializeFirebaseAuth();
    }
}
