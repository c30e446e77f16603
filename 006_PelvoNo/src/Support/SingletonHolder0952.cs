/*
 * Keeps one shared DataSet reference in a static field, which is null until code assigns one.
 */
using System.Data;

namespace Support
{
	internal sealed class SingletonHolder0952
	{
		internal static DataSet Data;
	}
}
