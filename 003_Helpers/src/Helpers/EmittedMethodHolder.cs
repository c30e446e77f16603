/*
 * Shares one DynamicMethod via a static field, null until assigned.
 */
using System.Reflection.Emit;

namespace Helpers
{
    internal sealed class EmittedMethodHolder
    {
        internal static DynamicMethod EmittedMethod;
    }
}
