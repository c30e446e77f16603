/*
 * Keeps one form reference in a static field shared across the app domain; it is null until
 * assigned.
 */
using System.Windows.Forms;
using MomentumViewer;

namespace Singletons
{
	internal sealed class DevToolsFormHolder
	{
		internal static ObmelorDevToolsForm Form;
	}
}
