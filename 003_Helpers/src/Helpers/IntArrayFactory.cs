/*
 * Allocates a zero-filled int array; a negative length throws OverflowException.
 */
namespace Helpers
{
    internal sealed class IntArrayFactory
    {
        internal static int[] CreateIntArray(int length)
        {
            return new int[length];
        }
    }
}
