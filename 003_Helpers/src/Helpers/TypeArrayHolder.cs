/*
 * Shares one Type array through a static field, null until assigned.
 */
using System;

namespace Helpers
{
    internal sealed class TypeArrayHolder
    {
        internal static Type[] ParameterTypes;
    }
}
