/*
 * Returns a FieldInfo array's length as nuint; a null array throws.
 */
namespace Helpers
{
    internal sealed class FieldArrayLength
    {
        internal static nuint GetFieldCount(System.Reflection.FieldInfo[] fields)
        {
            return (nuint)fields.Length;
        }
    }
}
