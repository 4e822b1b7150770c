/*
 * Extends ActivityData with the user's weight as a performance field.
 */
namespace Sydenor.Backend.Activity {
    public class ActivityApiData : ActivityData {
        // Performance data
        public float UserWeight;
    }
}
