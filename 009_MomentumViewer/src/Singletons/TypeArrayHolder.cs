/*
 * Keeps one Type array reference in a static field; readers share the array last stored.
 */
using System;
using PelvoNo;

namespace Singletons
{
	internal sealed class TypeArrayHolder
	{
		internal static Type[] Types;
	}
}
