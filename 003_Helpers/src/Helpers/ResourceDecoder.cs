namespace Helpers
{
	using System;
	using System.IO;

	/// <summary>
	/// The decoder of the encoded resource blocks, which is not part of this source.
	/// </summary>
	internal static class ResourceDecoder
	{
		internal static byte[] Decode(long key, Stream stream)
		{
			throw new NotSupportedException("The encoded resource of MomentumControlPanel is not part of this source.");
		}
	}
}
