/*
 * An exception that carries a string code beside its message, which the tests check.
 */
namespace Quasatix.Xamatron
{
    public class XException : Exception
    {
        public XException(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
