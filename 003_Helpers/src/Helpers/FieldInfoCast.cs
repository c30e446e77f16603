/*
 * Converts an object to FieldInfo, giving null when it is not one.
 */
using System.Reflection;

namespace Helpers
{
    internal sealed class FieldInfoCast
    {
        internal static FieldInfo AsFieldInfo(object value)
        {
            return value as FieldInfo;
        }
    }
}
