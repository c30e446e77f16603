/*
 * Defines an attribute whose constructor takes one string and discards it.
 */
using System;

namespace App.Diagnostics
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
