/*
 * Implements IFirebaseAuthAdapter with an initialization that does nothing.
 */
namespace Sydenor.Backend.Firebase
{
    public class FirebaseAuthAdapterUnsupported : IFirebaseAuthAdapter
    {
        public void InitializeFirebaseAuth()
        {
        }
    }
}
