/*
 * Declares an attribute that accepts one string argument and discards it.
 */
namespace Helpers
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
