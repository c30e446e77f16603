/*
 * Stores one shared char array in a static field, which stays null until some code assigns it.
 */
namespace Support
{
	internal sealed class SingletonHolder1482
	{
		internal static char[] Separators;
	}
}
