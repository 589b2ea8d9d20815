/*
 * An abstract application type with no members, produced through CreateApplication.
 */
namespace Quasatix.Xamatron
{
    public abstract class XamatronApplication
    {
    }
}
