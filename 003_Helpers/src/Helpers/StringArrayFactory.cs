/*
 * Allocates a string array of the given length, every element null.
 */
namespace Helpers
{
    internal sealed class StringArrayFactory
    {
        internal static string[] CreateStringArray(int length)
        {
            return new string[length];
        }
    }
}
