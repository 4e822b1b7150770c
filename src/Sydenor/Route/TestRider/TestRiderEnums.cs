/*
 * Settings for simulated test riders: their gender, with Random as a third choice, how each rider
 * rides, and how the group is placed, split or merged on the route.
 */
namespace Sydenor.Backend.Route.TestRider
{
    public enum TestRiderGender
    {
        Male = 0,
        Female = 1,
        Random = 2
    }

    public enum TestRiderMode
    {
        Constant = 0,
        ConstantRandom = 1,
        Attack = 2
    }

    public enum TestRidersMode
    {
        OnTheStart = 0,
        UniformDistribution = 1,
        RandomDistribution = 2,
        StartSort = 3,
        GroupSplit1 = 4,
        GroupSplit2 = 5,
        GroupMerge1 = 6,
        GroupMerge2 = 7
    }
}
