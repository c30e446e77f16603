using System.Reflection;

namespace PelvoNo
{
    public static class ObjectExtensions
    {
        private static readonly MethodInfo memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A new object of the same type whose fields hold the source's values; objects that the
        /// fields refer to are shared, not copied. A null source gives null.
        /// </summary>
        public static T Copy<T>(this T source) where T : class
        {
            return source == null ? null : (T)memberwiseClone.Invoke(source, null);
        }
    }
}
