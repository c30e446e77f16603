/*
 * Casts an object to Icon; null passes, other types throw InvalidCastException.
 */
using System.Drawing;

namespace Helpers
{
    internal sealed class IconCast
    {
        internal static Icon ToIcon(object value)
        {
            return (Icon)value;
        }
    }
}
