using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace vOKOinstaller.Tests
{
	/// <summary>
	/// Runs the installer as a user does: its own Mono process on the X display (Xvfb with openbox),
	/// driven with xdotool keys, with an install description served on the port of its instUrl.
	/// </summary>
	public class Wizard : IDisposable
	{
		public const int Port = 8470;
		public static readonly String Root = FindRoot();
		public static readonly String Installer = Path.Combine(Root, "src/bin/Debug/net48/vOKOinstaller.exe");
		public static readonly String Payload = Path.Combine(Root, "tests/payload/bin/Debug/net48/payload.exe");
		public static readonly String Site = Path.Combine(Root, "stubs/site");
		public const String Title = "tor vOKO-2007";	// ASCII part of "Instalátor vOKO-2007": xdotool matches bytes

		public readonly String Folder;
		public readonly List<String> Requests = new List<String>();
		private readonly List<Process> processes = new List<Process>();

		public Wizard(String siteDir)
		{
			Folder = Path.Combine(Path.GetTempPath(), "voko-test-"+Guid.NewGuid().ToString("N").Substring(0, 8));
			ProcessStartInfo info = new ProcessStartInfo("python3", "-u -m http.server "+Port+" --cgi --bind 127.0.0.1 --directory \""+siteDir+"\"");
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			info.RedirectStandardOutput = true;
			Process server = Process.Start(info);
			processes.Add(server);
			server.ErrorDataReceived += (s, e) => { if (e.Data!=null) lock (Requests) Requests.Add(e.Data); };
			server.BeginErrorReadLine();
			Assert.StartsWith("Serving HTTP", server.StandardOutput.ReadLine() ?? "the download server did not start: port "+Port+" in use?");
		}

		public int RequestsFor(String file)
		{
			lock (Requests) return Requests.FindAll(r => r.Contains("GET /"+file+" ")).Count;
		}

		/// <summary>A wizard against a description of the test's own, with a licence: the root element's other attributes and children, and the files it names.</summary>
		public static Wizard ForDescription(String rootAttributesAndItems, params String[] files)
		{
			String[] all = new String[files.Length+1];
			all[0] = "license.txt";
			files.CopyTo(all, 1);
			return ForDocument("<vOKO:InstallInformation xmlns:vOKO=\"http://vOKOserver/vOKO/XSD/vOKO/v0100\" license=\"http://localhost:8470/license.txt\" "+rootAttributesAndItems+"</vOKO:InstallInformation>", all);
		}

		public static Wizard ForDocument(String document, params String[] files)
		{
			String dir = Path.Combine(Path.GetTempPath(), "voko-site-"+Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "install.xml"), document);
			foreach (String file in files)
			{
				File.WriteAllText(Path.Combine(dir, file), "obsah "+file);
			}
			File.Copy(Payload, Path.Combine(dir, "setup.exe"));
			Wizard wizard = new Wizard(dir);
			wizard.ownSite = dir;
			return wizard;
		}
		private String ownSite;

		/// <summary>Serves "cgi-bin/"+name through a CGI script, whose reply has no Content-Length, as a chunked download has none.</summary>
		public void ServeWithoutLength(String name, String content)
		{
			String script = Path.Combine(ownSite, "cgi-bin", name);
			Directory.CreateDirectory(Path.GetDirectoryName(script));
			File.WriteAllText(script, "#!/bin/sh\necho 'Content-Type: text/plain'\necho\nprintf '"+content+"'\n");
			Process.Start("chmod", "+x \""+script+"\"").WaitForExit();
		}

		/// <summary>Where the test's own "run" payload logs its runs.</summary>
		public Dictionary<String, String> PayloadEnvironment(String exitCode)
		{
			Dictionary<String, String> env = new Dictionary<String, String>();
			env["PAYLOAD_LOG"] = Path.Combine(ownSite, "payload.log");
			if (exitCode!=null) env["PAYLOAD_EXIT"] = exitCode;
			return env;
		}

		public String[] PayloadRuns()
		{
			String log = Path.Combine(ownSite, "payload.log");
			return File.Exists(log) ? File.ReadAllLines(log) : new String[0];
		}

		/// <summary>Starts the installer (or uninst.exe with its arguments) and waits for its window.</summary>
		public Process StartInstaller(String exe, String[] args, IDictionary<String, String> env)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\""+exe+"\" "+String.Join(" ", Array.ConvertAll(args, a => "\""+a+"\"")));
			info.UseShellExecute = false;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			if (env!=null) foreach (KeyValuePair<String, String> pair in env) info.EnvironmentVariables[pair.Key] = pair.Value;
			Process p = Process.Start(info);
			processes.Add(p);
			Assert.True(WaitWindow(Title), "the wizard's window did not open");
			Thread.Sleep(1500);
			return p;
		}

		/// <summary>From the welcome page, through the licence, to the settings page; types the folder and presses "Dále ->".</summary>
		public void WalkToInstall()
		{
			Key("Return");
			Thread.Sleep(1500);
			Key("Return");
			Thread.Sleep(1000);
			Key("shift+Tab", "shift+Tab", "End", "shift+Home");
			Xdotool("type", "--delay", "20", Folder);
			Key("Tab", "Tab", "Return");
		}

		public void InstallSample()
		{
			Process p = StartInstaller(Installer, new String[0], null);
			WalkToInstall();
			Until(() => File.Exists(Path.Combine(Folder, "uninst.exe")), "the install to write uninst.exe");
			Close(p);
		}

		/// <summary>On the last page the focused "Konec" closes the wizard without asking: anywhere else it asks.</summary>
		public static void Close(Process p)
		{
			Thread.Sleep(1500);
			Key("Return");
			Assert.True(p.WaitForExit(20000), "the wizard was not on its last page");
		}

		public static bool WaitWindow(String name)
		{
			return Xdotool("search", "--sync", "--name", name)==0;
		}

		public static bool WindowOpen(String name)
		{
			return Xdotool("search", "--name", name)==0;
		}

		public static void Key(params String[] keys)
		{
			String[] args = new String[keys.Length+1];
			args[0] = "key";
			keys.CopyTo(args, 1);
			Xdotool(args);
		}

		/// <summary>Runs xdotool; a search that a window closing under it ends with an X error (BadWindow) is run again.</summary>
		public static int Xdotool(params String[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("timeout", "30 xdotool "+String.Join(" ", Array.ConvertAll(args, a => "\""+a+"\"")));
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			while (true)
			{
				Process p = Process.Start(info);
				p.StandardOutput.ReadToEnd();
				String errors = p.StandardError.ReadToEnd();
				p.WaitForExit();
				if (args[0]!="search" || !errors.Contains("X Error")) return p.ExitCode;
			}
		}

		public static void Until(Func<bool> condition, String what)
		{
			DateTime end = DateTime.Now.AddSeconds(60);
			while (!condition())
			{
				if (DateTime.Now>end) throw new TimeoutException("waited in vain for "+what);
				Thread.Sleep(200);
			}
		}

		/// <summary>
		/// Reads a value (delete: false) or deletes a key (delete: true) in a new application domain: Mono's registry
		/// keeps what one domain has read, and would not see what the installer's process changed since.
		/// </summary>
		public static Object RegistryCall(RegistryKey hive, String key, String name, bool delete)
		{
			AppDomain domain = AppDomain.CreateDomain("registry");
			try
			{
				domain.SetData("args", new String[] { hive.Name, key, name, delete.ToString() });
				domain.DoCallBack(RegistryCallback);
				return domain.GetData("value");
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		private static void RegistryCallback()
		{
			String[] args = (String[])AppDomain.CurrentDomain.GetData("args");
			RegistryKey hive = args[0]==Registry.ClassesRoot.Name ? Registry.ClassesRoot : Registry.LocalMachine;
			if (args[3]==true.ToString())
			{
				hive.DeleteSubKeyTree(args[1], false);
				return;
			}
			RegistryKey key = hive.OpenSubKey(args[1]);
			AppDomain.CurrentDomain.SetData("value", key==null ? null : key.GetValue(args[2]));
		}

		public void Dispose()
		{
			foreach (Process p in processes)
			{
				try
				{
					if (!p.HasExited) p.Kill();
				}
				catch (InvalidOperationException)
				{}
			}
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			if (ownSite!=null) Directory.Delete(ownSite, true);
		}

		private static String FindRoot()
		{
			String dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "src/vOKOinstaller.csproj"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}
	}
}
