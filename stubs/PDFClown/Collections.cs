// Stand-in for PDF Clown (org.pdfclown), written from PelvoNo's calls: the collection helpers of
// org.pdfclown.util.collections.generic.
using System.Collections.Generic;

namespace org.pdfclown.util.collections.generic
{
	public static class Extension
	{
		/// <summary>
		/// Adds every item of the source to the collection.
		/// </summary>
		public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> source)
		{
			foreach (T item in source)
				collection.Add(item);
		}
	}
}
