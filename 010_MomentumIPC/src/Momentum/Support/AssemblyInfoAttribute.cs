/*
 * Assembly-level attribute that takes one string argument and stores nothing.
 */
using System;

namespace Momentum.Support
{
    [AttributeUsage(AttributeTargets.Assembly)]
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
