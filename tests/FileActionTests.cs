/*
 * Installs a description that mixes a "run" item with its own uninstall action, an "install"
 * package with its own licence, two conditional downloads and a download without Content-Length,
 * then uninstalls it with the written uninst.exe. The payload log records each run, so one log
 * checks both directions: a run with no arguments at install, and a run with the uninstall params
 * at removal.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;

namespace vOKOinstaller.Tests
{
	/// <summary>"run" and "install" items, an item with its own licence, and conditions, installed and uninstalled.</summary>
	public class FileActionTests
	{
		[Fact]
		public void RunAndInstallItemsGoBothWays()
		{
			using (Wizard wizard = Wizard.ForDescription("uninstTypeName=\"vOKO-actions\" uninstTypeDesc=\"vOKO akce\">"
				+"<vOKO:File action=\"run\" path=\"http://localhost:8470/setup.exe\"><vOKO:Uninstall action=\"run\" params=\"--remove all\" /></vOKO:File>"
				+"<vOKO:File action=\"install\" path=\"http://localhost:8470/component.msi\" license=\"http://localhost:8470/component.txt\" />"
				+"<vOKO:File action=\"download\" path=\"http://localhost:8470/ie.txt\" cond=\"no-mshtml\" />"
				+"<vOKO:File action=\"download\" path=\"http://localhost:8470/old.txt\" cond=\"winver&lt;1.0\" />"
				+"<vOKO:File action=\"download\" path=\"http://localhost:8470/cgi-bin/stream.txt\" />",
				"component.msi", "component.txt", "ie.txt", "old.txt"))
			{
				// Writes into ownSite, so it works only on a wizard built by ForDescription or
				// ForDocument; stream.txt is not in the files list above, so this CGI script is
				// its only source.
				wizard.ServeWithoutLength("stream.txt", "obsah bez delky");
				Process p = wizard.StartInstaller(Wizard.Installer, new String[0], wizard.PayloadEnvironment(null));
				wizard.WalkToInstall();
				// The component's licence comes back mid-install; its "Souhlasím" takes the space bar there (Mono drops Return inside the install's wait loop).
				Wizard.Until(() => File.Exists(Path.Combine(wizard.Folder, "component.txt")), "the component's licence");
				Thread.Sleep(1500);
				Wizard.Key("space");
				Wizard.Until(() => File.Exists(Path.Combine(wizard.Folder, "uninst.exe")), "the install to write uninst.exe");
				Wizard.Close(p);

				// The payload writes "run " plus its space-joined arguments, so an empty argument
				// list gives "run " with the trailing space.
				Assert.Equal(new String[] { "run " }, wizard.PayloadRuns());
				Assert.True(File.Exists(Path.Combine(wizard.Folder, "setup.exe")), "a run item with an uninstall action is kept");
				Assert.True(File.Exists(Path.Combine(wizard.Folder, "component.msi")));
				Assert.True(File.Exists(Path.Combine(wizard.Folder, "ie.txt")), "no-mshtml holds here");
				Assert.Equal(0, wizard.RequestsFor("old.txt"));
				Assert.Equal("obsah bez delky", File.ReadAllText(Path.Combine(wizard.Folder, "stream.txt")));
				XmlDocument uninst = new XmlDocument();
				uninst.Load(Path.Combine(wizard.Folder, "uninst.xml"));
				XmlNodeList files = uninst.DocumentElement.GetElementsByTagName("vOKO:File");
				// Five items minus old.txt, whose winver<1.0 condition fails, leaves four entries
				// in description order.
				Assert.Equal(4, files.Count);
				Assert.Equal("--remove all", ((XmlElement)files[0].FirstChild).GetAttribute("params"));
				// The licence is kept as the file name in the install folder, not as the URL that
				// the description gave.
				Assert.Equal("component.txt", ((XmlElement)files[1]).GetAttribute("license"));

				// The uninstall runs the run item again with its params, and asks before Windows Installer removes the component.
				p = wizard.StartInstaller(Path.Combine(wizard.Folder, "uninst.exe"), new String[] { "--uninstall", Path.Combine(wizard.Folder, "uninst.xml") }, wizard.PayloadEnvironment(null));
				Assert.True(Wizard.WaitWindow("Pozor!"));
				Wizard.Key("Return");
				Assert.True(Wizard.WaitWindow("Dotaz"));
				Wizard.Key("Return");
				Wizard.Until(() => !Directory.Exists(wizard.Folder), "the install folder to go");
				Wizard.Close(p);
				Assert.Equal(new String[] { "run ", "run --remove all" }, wizard.PayloadRuns());
			}
		}
	}
}
