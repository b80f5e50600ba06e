// Stand-in for the Microsoft.mshtml interop assembly (Internet Explorer's HTML document COM types),
// which exists on Windows only. It lets installForm.cs compile; it is never copied beside the exe,
// so the installer's "no-mshtml" condition finds the component missing, as on a machine without it.
namespace mshtml
{
	public interface HTMLDocument
	{
	}

	public class HTMLDocumentClass : HTMLDocument
	{
	}
}
