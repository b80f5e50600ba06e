/*
 * Installs the sample product from stubs/site and checks each trace it leaves: copied files, a
 * file association, a start-menu shortcut, an Uninstall registry entry and the uninst.exe and
 * uninst.xml pair. A second test reads the registered UninstallString back and runs that command
 * twice. It declines the first time and accepts the second, showing that only acceptance removes
 * the files, the shortcut group and the registry keys.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace vOKOinstaller.Tests
{
	/// <summary>Installs the sample product of stubs/site, and removes it with the uninstaller that the install registers.</summary>
	public class SampleProductTests
	{
		// Under Mono the start-menu folder (SpecialFolder.Programs) is "", so the group lands at the root.
		const String Group = "/vOKO-2007 ukázka";
		const String UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\vOKO-sample";

		[Fact]
		public void InstallPutsTheSampleProductInPlace()
		{
			using (Wizard wizard = new Wizard(Wizard.Site))
			{
				try
				{
					wizard.InstallSample();

					Assert.Equal(File.ReadAllText(Path.Combine(Wizard.Site, "viewer.cmd")), File.ReadAllText(Path.Combine(wizard.Folder, "viewer.cmd")));
					Assert.Equal(File.ReadAllText(Path.Combine(Wizard.Site, "readme.txt")), File.ReadAllText(Path.Combine(wizard.Folder, "doc/readme.txt")));
					Assert.Equal(File.ReadAllText(Path.Combine(Wizard.Site, "license.txt")), File.ReadAllText(Path.Combine(wizard.Folder, "license.txt")));
					// The installer writes Windows-style paths, so the expected target joins the
					// Unix temp folder and the file name with a backslash.
					String target = wizard.Folder+"\\viewer.cmd";
					Assert.Equal("vOKO.Document", Wizard.RegistryCall(Registry.ClassesRoot, ".voko", "", false));
					Assert.Equal("\""+target+"\" \"%1\"", Wizard.RegistryCall(Registry.ClassesRoot, @"vOKO.Document\shell\open\command", "", false));
					Assert.Equal(target, File.ReadAllText(Group+"/Prohlížeč vOKO.lnk"));
					Assert.Equal("vOKO-2007 ukázkový produkt", Wizard.RegistryCall(Registry.LocalMachine, UninstallKey, "DisplayName", false));
					Assert.Equal("\""+wizard.Folder+"\\uninst.exe\" --uninstall \""+wizard.Folder+"\\uninst.xml\"", Wizard.RegistryCall(Registry.LocalMachine, UninstallKey, "UninstallString", false));
					XmlDocument uninst = new XmlDocument();
					uninst.Load(Path.Combine(wizard.Folder, "uninst.xml"));
					Assert.Equal("vOKO:UnInstallInformation", uninst.DocumentElement.Name);
					Assert.Equal(wizard.Folder, uninst.DocumentElement.GetAttribute("installPath"));
					Assert.Equal(2, uninst.DocumentElement.GetElementsByTagName("vOKO:File").Count);
					// The test expects uninst.exe to be the installer's own executable and checks
					// this by comparing sizes.
					Assert.Equal(new FileInfo(Wizard.Installer).Length, new FileInfo(Path.Combine(wizard.Folder, "uninst.exe")).Length);
				}
				finally
				{
					// Wizard.Dispose removes only the install folder and a site of the test's own,
					// so the registry keys and the shortcut group are cleared here, even when an
					// assertion above fails.
					Wizard.RegistryCall(Registry.ClassesRoot, ".voko", null, true);
					Wizard.RegistryCall(Registry.ClassesRoot, "vOKO.Document", null, true);
					Wizard.RegistryCall(Registry.LocalMachine, UninstallKey, null, true);
					if (Directory.Exists(Group)) Directory.Delete(Group, true);
				}
			}
		}

		[Fact]
		public void RegisteredUninstallRemovesTheProduct()
		{
			using (Wizard wizard = new Wizard(Wizard.Site))
			{
				wizard.InstallSample();
				String command = (String)Wizard.RegistryCall(Registry.LocalMachine, UninstallKey, "UninstallString", false);
				Match m = Regex.Match(command, "^\"([^\"]+)\" (--uninstall) \"([^\"]+)\"$");
				Assert.True(m.Success, command);

				// No keeps everything.
				System.Diagnostics.Process p = wizard.StartInstaller(m.Groups[1].Value, new String[] { m.Groups[2].Value, m.Groups[3].Value }, null);
				Assert.True(Wizard.WaitWindow("Pozor!"));
				// Tab moves focus off the default button, so Return answers No.
				Wizard.Key("Tab", "Return");
				Wizard.Close(p);
				Assert.True(File.Exists(Path.Combine(wizard.Folder, "uninst.xml")));
				Assert.True(File.Exists(Group+"/Prohlížeč vOKO.lnk"));

				p = wizard.StartInstaller(m.Groups[1].Value, new String[] { m.Groups[2].Value, m.Groups[3].Value }, null);
				Assert.True(Wizard.WaitWindow("Pozor!"));
				Wizard.Key("Return");
				Wizard.Until(() => !Directory.Exists(wizard.Folder), "the install folder to go");
				Wizard.Close(p);

				Assert.False(Directory.Exists(Group));
				Assert.Null(Wizard.RegistryCall(Registry.ClassesRoot, ".voko", "", false));
				Assert.Null(Wizard.RegistryCall(Registry.ClassesRoot, "vOKO.Document", "", false));
				Assert.Null(Wizard.RegistryCall(Registry.LocalMachine, UninstallKey, "DisplayName", false));
			}
		}
	}
}
