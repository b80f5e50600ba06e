// Stand-in for the shell-link library that creates Windows shortcuts (.lnk) through Windows Script Host,
// which exists on Windows only. Compiled into the installer: a shortcut here is a file <folder>\<name>.lnk
// whose text names its target.
using System;
using System.IO;

namespace ShellLinks
{
	public class Link
	{
		public static void Update(String folder, String target, String name, bool create)
		{
			String linkPath = Path.Combine(folder, name+".lnk");
			if (create)
			{
				File.WriteAllText(linkPath, target);
			}
			else if (File.Exists(linkPath))
			{
				File.Delete(linkPath);
			}
		}

		public static void Update(Environment.SpecialFolder folder, String target, String name, bool create)
		{
			Update(Environment.GetFolderPath(folder), target, name, create);
		}
	}
}
