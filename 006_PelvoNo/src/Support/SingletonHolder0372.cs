/*
 * Stores one shared string array in a static field, which stays null until it is assigned.
 */
namespace Support
{
	internal sealed class SingletonHolder0372
	{
		internal static string[] Values;
	}
}
