// Stand-in for System.Web.Optimization, written from the calls of DICOMWorklistManager: bundles are
// named lists of site files, and Styles.Render writes one link tag per file (the files
// are served as they are, neither joined nor minified).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace System.Web.Optimization
{
	public class Bundle
	{
		readonly List<string> _Files = new List<string>();

		public Bundle(string virtualPath)
		{
			Path = virtualPath;
		}

		public string Path { get; private set; }

		public IEnumerable<string> Files => _Files;

		public Bundle Include(params string[] virtualPaths)
		{
			_Files.AddRange(virtualPaths);
			return this;
		}
	}

	public class StyleBundle : Bundle
	{
		public StyleBundle(string virtualPath) : base(virtualPath) { }
	}

	public class BundleCollection : List<Bundle>
	{
		public Bundle GetBundleFor(string bundleVirtualPath)
		{
			return this.FirstOrDefault(b => string.Equals(b.Path, bundleVirtualPath, StringComparison.OrdinalIgnoreCase));
		}
	}

	public static class BundleTable
	{
		public static BundleCollection Bundles { get; } = new BundleCollection();
	}

	public static class Styles
	{
		public static IHtmlString Render(params string[] paths)
		{
			return Tags.Render(paths, "<link href=\"{0}\" rel=\"stylesheet\"/>");
		}
	}

	static class Tags
	{
		internal static IHtmlString Render(string[] paths, string format)
		{
			var html = new StringBuilder();
			foreach (string path in paths)
			{
				Bundle bundle = BundleTable.Bundles.GetBundleFor(path);
				foreach (string file in bundle != null ? bundle.Files : new[] { path })
					html.AppendLine(string.Format(format, HttpUtility.HtmlAttributeEncode(VirtualPathUtility.ToAbsolute(file))));
			}
			return new HtmlString(html.ToString());
		}
	}
}
