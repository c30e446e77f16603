/*
 * Returns a string array's length as nuint; a null array throws.
 */
namespace Helpers
{
    internal sealed class StringArrayLength
    {
        internal static nuint GetStringCount(string[] values)
        {
            return (nuint)values.Length;
        }
    }
}
