using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace vOKOinstaller.Tests
{
	public class NavigationTests
	{
		[Fact]
		public void BrowseBackAndKonecAskingBeforeLeaving()
		{
			using (Wizard wizard = new Wizard(Wizard.Site))
			{
				Process p = wizard.StartInstaller(Wizard.Installer, new String[0], null);
				Wizard.Key("Return");
				Thread.Sleep(1500);
				Wizard.Key("Return");
				Thread.Sleep(1000);
				// On the settings page "Procházet..." lies a tab before the focused "Dále ->"; it opens the folder dialog, which Escape cancels.
				Wizard.Key("shift+Tab", "space");
				Assert.True(Wizard.WaitWindow("Browse For Folder"));
				Wizard.Key("Escape");
				Wizard.Until(() => !Wizard.WindowOpen("Browse For Folder"), "the folder dialog to close");
				// "<- Zpět" lies three tabs past "Procházet..."; on the start page "Dále ->" loads the description again.
				Wizard.Key("Tab", "Tab", "Tab", "Return");
				Thread.Sleep(1000);
				Wizard.Key("Return");
				Wizard.Until(() => wizard.RequestsFor("install.xml")==2, "the start page to load the description again");
				Thread.Sleep(1000);
				// From the licence page back to the start, then "Konec" beside "Dále ->".
				Wizard.Key("Tab", "Tab", "Return");
				Thread.Sleep(1000);
				Wizard.Key("Tab", "Return");
				Assert.True(Wizard.WaitWindow("Konec instalace!"));
				Wizard.Key("Tab", "Return");
				Thread.Sleep(1500);
				Assert.False(p.HasExited, "No must keep the wizard open");
				Wizard.Key("Return");
				Assert.True(Wizard.WaitWindow("Konec instalace!"));
				Wizard.Key("Return");
				Assert.True(p.WaitForExit(20000), "Yes must end the wizard");
			}
		}
	}
}
