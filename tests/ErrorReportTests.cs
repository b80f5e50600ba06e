/*
 * Checks that a wrong install description or a faulty item stops the install with a report window
 * instead of finishing it. Each test serves its own description from a temporary site and walks
 * the wizard with keys. It then checks the HTTP request log and the install folder to confirm that
 * nothing was downloaded or recorded.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace vOKOinstaller.Tests
{
	/// <summary>What the wizard reports when the install description or an item is wrong.</summary>
	public class ErrorReportTests
	{
		[Fact]
		public void AnotherRootElementKeepsTheWizardOnItsFirstPage()
		{
			// ForDocument serves this text as install.xml exactly as given; its root is an
			// UnInstallInformation element, not the InstallInformation root that ForDescription
			// would build.
			using (Wizard wizard = Wizard.ForDocument("<vOKO:UnInstallInformation xmlns:vOKO=\"http://vOKOserver/vOKO/XSD/vOKO/v0100\" />"))
			{
				wizard.StartInstaller(Wizard.Installer, new String[0], null);
				// Each "Dále ->" loads the description again and reports it again: the wizard neither moves on nor hangs.
				for (int i = 1; i<=3; i++)
				{
					Wizard.Key("Return");
					Assert.True(Wizard.WaitWindow("Chyba konfigurace instalace!"), "no report on try "+i);
					Wizard.Key("Return");
					Wizard.Until(() => !Wizard.WindowOpen("Chyba konfigurace instalace!"), "the report to close");
				}
				// RequestsFor counts server log lines containing "GET /install.xml ", so this
				// requires exactly one fetch per press and no other fetch.
				Assert.Equal(3, wizard.RequestsFor("install.xml"));
			}
		}

		[Fact]
		public void AnItemWithoutActionFailsTheInstall()
		{
			// The leading ">" closes the root start tag that ForDescription opened, so the root
			// gets no extra attributes and holds a single File element with no action.
			using (Wizard wizard = Wizard.ForDescription("><vOKO:File path=\"http://localhost:8470/a.txt\" />", "a.txt"))
			{
				Process p = wizard.StartInstaller(Wizard.Installer, new String[0], null);
				wizard.WalkToInstall();
				Assert.True(Wizard.WaitWindow("Chyba konfigurace instalace!"));
				Wizard.Key("Return");
				Wizard.Close(p);
				Assert.False(File.Exists(Path.Combine(wizard.Folder, "uninst.xml")));
				Assert.Equal(0, wizard.RequestsFor("a.txt"));
			}
		}

		[Fact]
		public void ARunItemThatExitsWithAnErrorFailsTheInstall()
		{
			using (Wizard wizard = Wizard.ForDescription("uninstTypeName=\"vOKO-failed\" uninstTypeDesc=\"vOKO\"><vOKO:File action=\"run\" path=\"http://localhost:8470/setup.exe\" />"))
			{
				Process p = wizard.StartInstaller(Wizard.Installer, new String[0], wizard.PayloadEnvironment("3"));
				wizard.WalkToInstall();
				Wizard.Until(() => wizard.PayloadRuns().Length==1, "the item to run");
				Wizard.Close(p);
				Assert.False(File.Exists(Path.Combine(wizard.Folder, "uninst.xml")));
			}
		}

		[Fact]
		public void AMalformedWinverConditionIsReported()
		{
			using (Wizard wizard = Wizard.ForDescription("><vOKO:File action=\"download\" path=\"http://localhost:8470/a.txt\" cond=\"winver>5\" />", "a.txt"))
			{
				Process p = wizard.StartInstaller(Wizard.Installer, new String[0], null);
				wizard.WalkToInstall();
				Assert.True(Wizard.WaitWindow("Chyba serveru!"));
				Wizard.Key("Return");
				Wizard.Close(p);
				Assert.Equal(0, wizard.RequestsFor("a.txt"));
			}
		}
	}
}
