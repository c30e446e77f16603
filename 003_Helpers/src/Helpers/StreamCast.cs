/*
 * Converts an object to Stream with as, giving null for non-streams.
 */
using System.IO;

namespace Helpers
{
    internal sealed class StreamCast
    {
        internal static Stream AsStream(object value)
        {
            return value as Stream;
        }
    }
}
