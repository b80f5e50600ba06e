// Stand-in for Microsoft.Web.Services (Web Services Enhancements 1.0), which exists on Windows only.
// It lets installForm.cs compile; it is never copied beside the exe, so the installer's "no-wse"
// condition finds the component missing, as on a machine without it.
namespace Microsoft.Web.Services
{
	public class UriList
	{
	}
}
