// Stand-in for Windows Installer (msiexec.exe), a host program that exists on Windows only.
// "msiexec /i <package>" installs and "msiexec /x <package>" removes a package: here both
// succeed (exit code 0) when the package file exists and fail (exit code 1) otherwise.
using System;
using System.IO;

namespace msiexec
{
	public class Program
	{
		public static int Main(String[] args)
		{
			if (args.Length!=2 || (args[0]!="/i" && args[0]!="/x"))
			{
				Console.Error.WriteLine("usage: msiexec /i|/x <package>");
				return 1;
			}
			if (!File.Exists(args[1]))
			{
				Console.Error.WriteLine("package not found: "+args[1]);
				return 1;
			}
			Console.WriteLine((args[0]=="/i" ? "installed " : "removed ")+args[1]);
			return 0;
		}
	}
}
