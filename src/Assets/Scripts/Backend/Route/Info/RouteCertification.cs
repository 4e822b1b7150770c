/*
 * Ranks route certification levels with fixed integer values, from New (0) up to Premium (4).
 */
namespace Sydenor.Backend.Route.Info {
    public enum RouteCertification {
        New = 0,
        Poor = 1,
        Verified = 2,
        Certified = 3,
        Premium = 4,
    }
}
