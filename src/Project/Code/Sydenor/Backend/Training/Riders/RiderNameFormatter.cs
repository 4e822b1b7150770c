/*
 * Picks a display name for a rider: both real names must have at least two characters, otherwise
 * the username is returned.
 */
namespace Sydenor.Backend.Training.Riders
{
    public static class RiderNameFormatter
    {
        private const int MinFirstNameLength = 2;
        private const int MinLastNameLength = 2;

        public static string FormatName(RiderDisplayStyle style, string username, string firstName = null, string lastName = null)
        {
            if (FirstnameValid(firstName) && LastnameValid(lastName))
            {
                switch (style)
                {
                    default:
                        return firstName + " " + lastName;
                    case RiderDisplayStyle.NameShort:
                        // With NameShort, first name "Ann" and last name "Ko" give "A.Ko"; any
                        // other style gives "Ann Ko".
                        return string.Format("{0}.{1}", firstName[0], lastName);
                }
            }

            return username;
        }
        private static bool FirstnameValid(string firstname)
        {
            // A null name fails, since the lifted comparison with null is false.
            return firstname?.Length >= MinFirstNameLength;
        }
        private static bool LastnameValid(string lastname)
        {
            return lastname?.Length >= MinLastNameLength;
        }
    }
}
