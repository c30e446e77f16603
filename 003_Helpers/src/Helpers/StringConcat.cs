/*
 * Joins two objects' string forms; null arguments count as empty strings.
 */
namespace Helpers
{
    internal sealed class StringConcat
    {
        internal static string ConcatObjects(object first, object second)
        {
            return string.Concat(first, second);
        }
    }
}
