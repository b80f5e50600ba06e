// Stand-in for Microsoft.Web.Services2 (Web Services Enhancements 2.0), which exists on Windows only.
// It lets installForm.cs compile; it is never copied beside the exe, so the installer's "no-wse2"
// condition finds the component missing, as on a machine without it.
namespace Microsoft.Web.Services2
{
	public class Pipeline
	{
	}
}

namespace Microsoft.Web.Services2.Messaging
{
	// Only so that installForm.cs's "using Microsoft.Web.Services2.Messaging;" compiles.
	public class NamespaceMarker
	{
	}
}
