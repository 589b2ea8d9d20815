/*
 * A concrete application with no members of its own, which the tests expect at launch.
 */
using Quasatix.Xamatron;

namespace StalafitApp.Droid
{
    public class StalafitApp : XamatronApplication
    {
    }
}
