/*
 * Shares one JObject through a static field, null until assigned.
 */
using Newtonsoft.Json.Linq;

namespace Helpers
{
    internal sealed class JsonRootHolder
    {
        internal static JObject JsonRoot;
    }
}
