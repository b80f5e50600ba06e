using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using mshtml;
using Microsoft.Web.Services;
using Microsoft.Web.Services2;
using Microsoft.Web.Services2.Messaging;

namespace vOKOinstaller
{
	public class installForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonNext;
		private System.Windows.Forms.Button buttonPrev;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.TabPage welcomeTabPage;
		private System.Windows.Forms.Label welcomeLabel;
		private System.Windows.Forms.TabPage licenseTabPage;
		private System.Windows.Forms.Label labelLic;
		private System.Windows.Forms.RichTextBox richTextBox;
		private System.Windows.Forms.TabPage settingsTabPage;
		private System.Windows.Forms.Label labelSettings;
		private System.Windows.Forms.GroupBox groupBox;
		private System.Windows.Forms.TextBox pathBox;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.TabPage progressTabPage;
		private System.Windows.Forms.Label labelProgress;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.TextBox outputBox;
		private System.Windows.Forms.TabPage endTabPage;
		private System.Windows.Forms.Label labelFinal;

		/// <summary>
		/// Shared by XmlLoad, downloadFile and loadLicense. Once it is true, every later request is
		/// sent directly instead of through the default proxy.
		/// </summary>
		private bool proxyBypass;
		/// <summary>
		/// Set just before install() runs. While it is true, loadLicense writes license text to
		/// disk, and the license tab's Next and Back buttons return to the progress tab instead of
		/// the settings tab.
		/// </summary>
		private bool installing;
		/// <summary>
		/// Set by the Closing handler. The chunked download loop and the per-file license wait loop
		/// check it so they can stop when the user quits mid-install.
		/// </summary>
		private bool closing;
		/// <summary>
		/// True only after the uninstaller has written a cleanup batch file. The Closing handler
		/// then launches the file whose path is held in uninstallPath.
		/// </summary>
		private bool deleteStuff;
		/// <summary>
		/// Manifest address read from the embedded config resource at load time; XmlLoad accepts
		/// either a local path or an http(s) URL.
		/// </summary>
		private String instUrl;
		/// <summary>
		/// Null selects install mode. Otherwise it holds the uninstall record path from the command
		/// line, and later it may be replaced by the cleanup batch file path.
		/// </summary>
		private String uninstallPath;
		/// <summary>
		/// Holds the install manifest in install mode, or the loaded uninst.xml record in uninstall
		/// mode; both install() and uninstall() read from this field.
		/// </summary>
		private XmlDocument instDoc;
		/// <summary>
		/// Record that install() builds up step by step; buttonNext saves it as uninst.xml only
		/// after a successful install.
		/// </summary>
		private XmlDocument uninstDoc;
		/// <summary>
		/// Text of the top-level license, kept by loadLicense when not installing so that install()
		/// can write it into the target folder afterwards.
		/// </summary>
		private String license;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// Main passes null for a normal install, or the record path for uninstall. That choice
		/// decides the welcome text, whether Close is enabled on the progress tab, and whether
		/// Activated starts an uninstall.
		/// </summary>
		public installForm(String uninstPath)
		{
			#region Inicializace pro nás ruční kód
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			welcomeLabel.Text = "Vítejte v instalačním programu vOKO-2007."+Environment.NewLine+Environment.NewLine+Environment.NewLine+"Předtím, než budete pokračovat v instalaci, doporučujeme ukončit všechny ostatní programy."+Environment.NewLine+Environment.NewLine;
			// Only install mode needs network access, so only it adds the sentence asking for an
			// internet connection.
			if (uninstPath==null) welcomeLabel.Text+="Dále je nutné, aby byl tento počítač před pokračováním připojen k síti internet.";
			closing=false;
			installing=false;
			license=null;
			deleteStuff=false;
			uninstallPath=uninstPath;
			#endregion
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(installForm));
			this.pathBox = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.buttonNext = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.outputBox = new System.Windows.Forms.TextBox();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.welcomeTabPage = new System.Windows.Forms.TabPage();
			this.welcomeLabel = new System.Windows.Forms.Label();
			this.licenseTabPage = new System.Windows.Forms.TabPage();
			this.labelLic = new System.Windows.Forms.Label();
			this.richTextBox = new System.Windows.Forms.RichTextBox();
			this.settingsTabPage = new System.Windows.Forms.TabPage();
			this.labelSettings = new System.Windows.Forms.Label();
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.progressTabPage = new System.Windows.Forms.TabPage();
			this.labelProgress = new System.Windows.Forms.Label();
			this.endTabPage = new System.Windows.Forms.TabPage();
			this.labelFinal = new System.Windows.Forms.Label();
			this.label = new System.Windows.Forms.Label();
			this.buttonPrev = new System.Windows.Forms.Button();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.tabControl.SuspendLayout();
			this.welcomeTabPage.SuspendLayout();
			this.licenseTabPage.SuspendLayout();
			this.settingsTabPage.SuspendLayout();
			this.groupBox.SuspendLayout();
			this.progressTabPage.SuspendLayout();
			this.endTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// pathBox
			// 
			this.pathBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pathBox.Location = new System.Drawing.Point(16, 24);
			this.pathBox.Name = "pathBox";
			this.pathBox.Size = new System.Drawing.Size(270, 20);
			this.pathBox.TabIndex = 0;
			this.pathBox.Text = "";
			// 
			// browseButton
			// 
			this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.browseButton.Location = new System.Drawing.Point(286, 24);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(80, 20);
			this.browseButton.TabIndex = 1;
			this.browseButton.Text = "Procházet...";
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// buttonNext
			// 
			this.buttonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonNext.Location = new System.Drawing.Point(288, 320);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new System.Drawing.Size(80, 23);
			this.buttonNext.TabIndex = 2;
			this.buttonNext.Text = "Dále ->";
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(384, 320);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(80, 23);
			this.buttonClose.TabIndex = 3;
			this.buttonClose.Text = "Konec";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.Location = new System.Drawing.Point(0, 32);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(400, 20);
			this.progressBar.Step = 1;
			this.progressBar.TabIndex = 0;
			// 
			// outputBox
			// 
			this.outputBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.outputBox.Location = new System.Drawing.Point(0, 56);
			this.outputBox.Multiline = true;
			this.outputBox.Name = "outputBox";
			this.outputBox.ReadOnly = true;
			this.outputBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.outputBox.Size = new System.Drawing.Size(400, 224);
			this.outputBox.TabIndex = 5;
			this.outputBox.Text = "";
			this.outputBox.TextChanged += new System.EventHandler(this.outputBox_TextChanged);
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Appearance = System.Windows.Forms.TabAppearance.Buttons;
			this.tabControl.Controls.Add(this.welcomeTabPage);
			this.tabControl.Controls.Add(this.licenseTabPage);
			this.tabControl.Controls.Add(this.settingsTabPage);
			this.tabControl.Controls.Add(this.progressTabPage);
			this.tabControl.Controls.Add(this.endTabPage);
			this.tabControl.Location = new System.Drawing.Point(64, 8);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(408, 310);
			this.tabControl.TabIndex = 0;
			this.tabControl.TabStop = false;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// welcomeTabPage
			// 
			this.welcomeTabPage.Controls.Add(this.welcomeLabel);
			this.welcomeTabPage.Location = new System.Drawing.Point(4, 25);
			this.welcomeTabPage.Name = "welcomeTabPage";
			this.welcomeTabPage.Size = new System.Drawing.Size(400, 281);
			this.welcomeTabPage.TabIndex = 3;
			this.welcomeTabPage.Text = "Úvod";
			// 
			// welcomeLabel
			// 
			this.welcomeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.welcomeLabel.Location = new System.Drawing.Point(8, 32);
			this.welcomeLabel.Name = "welcomeLabel";
			this.welcomeLabel.Size = new System.Drawing.Size(384, 224);
			this.welcomeLabel.TabIndex = 0;
			// 
			// licenseTabPage
			// 
			this.licenseTabPage.Controls.Add(this.labelLic);
			this.licenseTabPage.Controls.Add(this.richTextBox);
			this.licenseTabPage.Location = new System.Drawing.Point(4, 25);
			this.licenseTabPage.Name = "licenseTabPage";
			this.licenseTabPage.Size = new System.Drawing.Size(400, 281);
			this.licenseTabPage.TabIndex = 0;
			this.licenseTabPage.Text = "License";
			// 
			// labelLic
			// 
			this.labelLic.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelLic.Location = new System.Drawing.Point(0, 0);
			this.labelLic.Name = "labelLic";
			this.labelLic.Size = new System.Drawing.Size(400, 32);
			this.labelLic.TabIndex = 6;
			// 
			// richTextBox
			// 
			this.richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.richTextBox.Location = new System.Drawing.Point(0, 40);
			this.richTextBox.Name = "richTextBox";
			this.richTextBox.ReadOnly = true;
			this.richTextBox.Size = new System.Drawing.Size(400, 240);
			this.richTextBox.TabIndex = 5;
			this.richTextBox.Text = "";
			// 
			// settingsTabPage
			// 
			this.settingsTabPage.Controls.Add(this.labelSettings);
			this.settingsTabPage.Controls.Add(this.groupBox);
			this.settingsTabPage.Location = new System.Drawing.Point(4, 25);
			this.settingsTabPage.Name = "settingsTabPage";
			this.settingsTabPage.Size = new System.Drawing.Size(400, 281);
			this.settingsTabPage.TabIndex = 1;
			this.settingsTabPage.Text = "Settings";
			// 
			// labelSettings
			// 
			this.labelSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelSettings.Location = new System.Drawing.Point(8, 32);
			this.labelSettings.Name = "labelSettings";
			this.labelSettings.Size = new System.Drawing.Size(382, 160);
			this.labelSettings.TabIndex = 3;
			this.labelSettings.Text = "V závislosti na konfiguraci Vašeho počítače bude nyní z internetu staženo asi 500" +
				"kB až 9,5MB dat.";
			// 
			// groupBox
			// 
			this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox.Controls.Add(this.pathBox);
			this.groupBox.Controls.Add(this.browseButton);
			this.groupBox.Location = new System.Drawing.Point(8, 208);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new System.Drawing.Size(382, 56);
			this.groupBox.TabIndex = 2;
			this.groupBox.TabStop = false;
			this.groupBox.Text = "Cílový adresář instalace";
			// 
			// progressTabPage
			// 
			this.progressTabPage.Controls.Add(this.labelProgress);
			this.progressTabPage.Controls.Add(this.progressBar);
			this.progressTabPage.Controls.Add(this.outputBox);
			this.progressTabPage.Location = new System.Drawing.Point(4, 25);
			this.progressTabPage.Name = "progressTabPage";
			this.progressTabPage.Size = new System.Drawing.Size(400, 281);
			this.progressTabPage.TabIndex = 2;
			this.progressTabPage.Text = "Progress";
			// 
			// labelProgress
			// 
			this.labelProgress.Location = new System.Drawing.Point(0, 8);
			this.labelProgress.Name = "labelProgress";
			this.labelProgress.Size = new System.Drawing.Size(464, 24);
			this.labelProgress.TabIndex = 6;
			this.labelProgress.Text = "Průběh instalace";
			// 
			// endTabPage
			// 
			this.endTabPage.Controls.Add(this.labelFinal);
			this.endTabPage.Location = new System.Drawing.Point(4, 25);
			this.endTabPage.Name = "endTabPage";
			this.endTabPage.Size = new System.Drawing.Size(400, 281);
			this.endTabPage.TabIndex = 4;
			this.endTabPage.Text = "Hotovo";
			// 
			// labelFinal
			// 
			this.labelFinal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelFinal.Location = new System.Drawing.Point(8, 32);
			this.labelFinal.Name = "labelFinal";
			this.labelFinal.Size = new System.Drawing.Size(382, 112);
			this.labelFinal.TabIndex = 0;
			this.labelFinal.Text = "Instalace je dokončena.";
			// 
			// label
			// 
			this.label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.label.Location = new System.Drawing.Point(8, 8);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(462, 24);
			this.label.TabIndex = 7;
			this.label.Text = "Instalátor vOKO-2007";
			// 
			// buttonPrev
			// 
			this.buttonPrev.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonPrev.Enabled = false;
			this.buttonPrev.Location = new System.Drawing.Point(208, 320);
			this.buttonPrev.Name = "buttonPrev";
			this.buttonPrev.Size = new System.Drawing.Size(80, 23);
			this.buttonPrev.TabIndex = 8;
			this.buttonPrev.Text = "<- Zpět";
			this.buttonPrev.Click += new System.EventHandler(this.buttonPrev_Click);
			// 
			// pictureBox
			// 
			this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
			this.pictureBox.Location = new System.Drawing.Point(8, 32);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(52, 280);
			this.pictureBox.TabIndex = 9;
			this.pictureBox.TabStop = false;
			// 
			// installForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(482, 351);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.buttonPrev);
			this.Controls.Add(this.label);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.buttonNext);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "installForm";
			this.Text = "Instalátor vOKO-2007";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.installForm_Closing);
			this.Load += new System.EventHandler(this.installForm_Load);
			this.Activated += new System.EventHandler(this.installForm_Activated);
			this.tabControl.ResumeLayout(false);
			this.welcomeTabPage.ResumeLayout(false);
			this.licenseTabPage.ResumeLayout(false);
			this.settingsTabPage.ResumeLayout(false);
			this.groupBox.ResumeLayout(false);
			this.progressTabPage.ResumeLayout(false);
			this.endTabPage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Hlavní metoda programu.
		/// </summary>
		[STAThread]
		static void Main(string[] Args)
		{
			// Uninstall mode needs both the exact "--uninstall" flag and a following path, which
			// matches the UninstallString written in buttonNext_Click. Any other argument list,
			// including an empty one, starts a normal install.
			if (Args.Length >= 2 && Args[0]=="--uninstall")
			{
				Application.Run(new installForm(Args[1]));
			}
			else
			{
				Application.Run(new installForm(null));
			}
		}

		#region Ostatní ruční kód
		private void XmlLoad(String address, ref XmlDocument xdoc)
		{
			xdoc = new XmlDocument();
			// Keeping whitespace nodes leaves the document text as read, and a null XmlResolver
			// stops external DTDs or entities from being fetched during parsing.
			xdoc.PreserveWhitespace=true;
			xdoc.XmlResolver=null;
			// Examples: "C:\setup.xml" has ":\" at index 1, "\\host\share\a.xml" starts with two
			// backslashes, and "setup.xml" contains no "://", so all three load directly.
			if (address.StartsWith("file://") || address.IndexOf(":\\")>0 || address.StartsWith("\\\\") || address.IndexOf("://")<0)
			{
				xdoc.Load(address);
			}
			else if (address.StartsWith("http://") || address.StartsWith("https://"))
			{
				HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(address);
				httpReq.ContentType="text/plain;";
				httpReq.Method="GET";
				httpReq.KeepAlive=false;
				// A WebProxy with no address makes the request connect directly, skipping the
				// system's default proxy.
				if (proxyBypass) httpReq.Proxy=new WebProxy();
				HttpWebResponse httpResp;
				try
				{
					httpResp = (HttpWebResponse)httpReq.GetResponse();
				}
				catch (System.Net.WebException ex)
				{
					// A refused or unreachable connection is not retried; it is rethrown with the
					// same message, status and response.
					if (ex.Status==System.Net.WebExceptionStatus.ConnectFailure)
					{
						xdoc = null;
						throw new System.Net.WebException(ex.Message, ex.InnerException, ex.Status, ex.Response);
					}
					else if (!proxyBypass && (ex.Status==System.Net.WebExceptionStatus.NameResolutionFailure || (ex.Status==System.Net.WebExceptionStatus.ProtocolError && httpReq.Proxy!=null && ((WebProxy)httpReq.Proxy).Address!=null)))
					{
						// Reached only while proxyBypass is still false, when name resolution
						// failed or a protocol error came through a proxy with a set Address. The
						// request is rebuilt with identical settings but a direct connection.
						httpReq = (HttpWebRequest)WebRequest.Create(address);
						httpReq.ContentType="text/plain;";
						httpReq.Method="GET";
						httpReq.KeepAlive=false;
						httpReq.Proxy=new WebProxy();
						try
						{
							httpResp = (HttpWebResponse)httpReq.GetResponse();
							// Direct access worked, so every later request in the session skips
							// the proxy from the first attempt.
							proxyBypass=true;
						}
						catch (System.Net.WebException ex2)
						{
							// A connect failure on the direct attempt also turns on bypass before
							// rethrowing, so later calls do not try the proxy again.
							if (ex2.Status==System.Net.WebExceptionStatus.ConnectFailure) proxyBypass=true;
							xdoc = null;
							throw new System.Net.WebException(ex2.Message, ex2.InnerException, ex2.Status, ex2.Response);
						}
					}
					else
					{
						xdoc = null;
						throw new System.Net.WebException(ex.Message, ex.InnerException, ex.Status, ex.Response);
					}
				}
				// The whole body is read as text and then parsed, so a response that is not
				// well-formed XML throws from LoadXml.
				StreamReader sr = new StreamReader(httpResp.GetResponseStream());
				String xml = sr.ReadToEnd();
				sr.Close();
				xdoc.LoadXml(xml);
			}
			else
			{
				xdoc = null;
			}
		}

		/// <summary>
		/// Associates extension ext with the program at path under HKEY_CLASSES_ROOT. When the
		/// association already matches exactly, nothing is written. Otherwise both the extension
		/// key and the type key are deleted and recreated. Failures show a message box and return
		/// without telling the caller.
		/// </summary>
		private void registerExtension(String path, String ext, String type, String typeDesc)
		{
			RegistryKey ClassesRoot = Registry.ClassesRoot;
			bool err=false;
			// Every key must exist, ".ext" must default to type, and the open command must equal
			// the quoted path plus "%1", compared case-insensitively. Example: path "C:\P\app.exe"
			// expects the value "\"c:\p\app.exe\" \"%1\"" after lower-casing. Any difference sets
			// err.
			if (ClassesRoot.OpenSubKey("."+ext)==null || ClassesRoot.OpenSubKey(type)==null || ClassesRoot.OpenSubKey(type+"\\DefaultIcon")==null || ClassesRoot.OpenSubKey(type+"\\shell\\")==null || ClassesRoot.OpenSubKey(type+"\\shell\\open")==null || ClassesRoot.OpenSubKey(type+"\\shell\\open\\command")==null || ClassesRoot.OpenSubKey("."+ext).GetValue("")==null || ClassesRoot.OpenSubKey("."+ext).GetValue("").ToString()!=type || ClassesRoot.OpenSubKey(type+"\\shell\\open\\command").GetValue("")==null || ClassesRoot.OpenSubKey(type+"\\shell\\open\\command").GetValue("").ToString().ToLower()!=String.Concat("\"",path.ToLower(),"\" \"%1\"")) err=true;
			if (err)
			{
				try
				{
					// Deleting a tree that does not exist throws, so errors here are ignored; the
					// next step recreates the key either way.
					ClassesRoot.DeleteSubKeyTree("."+ext);
				}
				catch
				{}
				try
				{
					RegistryKey key = ClassesRoot.CreateSubKey("."+ext);
					key.SetValue("",type);
					key.Close();
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Zápis do registru se nezdařil. "+ex.Message, "Chyba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
					// Returning here skips writing the type key, so a failed extension write never
					// leaves a half-built type entry.
					return;
				}

				try
				{
					ClassesRoot.DeleteSubKeyTree(type);
				}
				catch
				{}
				try
				{
					RegistryKey key = ClassesRoot.CreateSubKey(type);
					key.SetValue("",typeDesc);
					key.Close();

					key = ClassesRoot.CreateSubKey(String.Concat(type,"\\DefaultIcon"));
					// ",0" selects the first icon resource inside the executable, which Windows
					// shows for files of this type.
					key.SetValue("",String.Concat(path,",0"));
					key.Close();
					
					key = ClassesRoot.CreateSubKey(String.Concat(type,"\\shell\\open\\command"));
					// The quoted "%1" makes Windows pass the opened file's full path, spaces
					// included, as a single argument.
					key.SetValue("",String.Concat("\"",path,"\" \"%1\""));
					key.Close();
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Zápis do registru se nezdařil. "+ex.Message, "Chyba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			}
		}

		/// <summary>
		/// Downloads src into the file dst and returns true only after the file has been written.
		/// The proxy fallback matches XmlLoad, but failures are reported in outputBox and message
		/// boxes instead of being thrown. Progress is reported only when the server sends a
		/// positive Content-Length.
		/// </summary>
		private bool downloadFile(String src, String dst)
		{
			try
			{
				// Resetting here makes each file's progress start from zero, since install() calls
				// this method once per downloaded file.
				progressBar.Value=progressBar.Minimum;
				Uri uri;
				try
				{
					uri = new Uri(src);
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Chyba při načítání URL: "+ex.Message, "Chyba konfigurace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
				HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(uri);
				httpReq.KeepAlive=false;
				httpReq.ContentType="text/plain;";
				httpReq.Method="GET";
				if (proxyBypass) httpReq.Proxy=new WebProxy();
				HttpWebResponse httpResp;
				try
				{
					httpResp = (HttpWebResponse)httpReq.GetResponse();
				}
				catch (System.Net.WebException ex)
				{
					if (ex.Status==System.Net.WebExceptionStatus.ConnectFailure)
					{
						// Connection failures end the download at once; the DoEvents call lets the
						// new status line paint before the modal box blocks.
						outputBox.Text+="Soubor nedostupný."+Environment.NewLine;
						Application.DoEvents();
						System.Windows.Forms.MessageBox.Show("Soubor \""+src+"\" nedostupný. "+ex.Message, "Chyba konfigurace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}
					else if (!proxyBypass && (ex.Status==System.Net.WebExceptionStatus.NameResolutionFailure || (ex.Status==System.Net.WebExceptionStatus.ProtocolError && httpReq.Proxy!=null && ((WebProxy)httpReq.Proxy).Address!=null)))
					{
						// The same retry rule as XmlLoad: the request is rebuilt without the proxy
						// and, if it succeeds, bypass stays on for the session.
						outputBox.Text+="Proxy server nedostupný. Vypínám proxy..."+Environment.NewLine;
						Application.DoEvents();
						httpReq = (HttpWebRequest)WebRequest.Create(uri);
						httpReq.KeepAlive=false;
						httpReq.ContentType="text/plain;";
						httpReq.Method="GET";
						httpReq.Proxy=new WebProxy();
						try
						{
							httpResp = (HttpWebResponse)httpReq.GetResponse();
							proxyBypass=true;
						}
						catch (System.Net.WebException ex2)
						{
							if (ex2.Status==System.Net.WebExceptionStatus.ConnectFailure)
							{
								outputBox.Text+="Soubor nedostupný."+Environment.NewLine;
								// As in XmlLoad, a direct connect failure still turns bypass on,
								// so later files do not retry through the proxy.
								proxyBypass=true;
								Application.DoEvents();
								System.Windows.Forms.MessageBox.Show("Soubor \""+src+"\" nedostupný. "+ex2.Message, "Chyba konfigurace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
							else
							{
								outputBox.Text+="Server nedostupný."+Environment.NewLine;
								Application.DoEvents();
							}
							return false;
						}
					}
					else
					{
						outputBox.Text+="Server nedostupný."+Environment.NewLine;
						Application.DoEvents();
						return false;
					}
				}
				try
				{
					BinaryReader httpStreamReader = new BinaryReader(httpResp.GetResponseStream());
					byte[] buffer=null;
					// With a known length the body is read into a buffer of exactly that size. A
					// length of zero or -1 (not given, as with chunked transfer) goes to the else
					// branch instead.
					if (httpResp.ContentLength>0)
					{
						buffer = new byte[httpResp.ContentLength];
						int readBytes=0;
						int totalReadBytes=0;
						int needBytes=1024;
						// rb asks for at most 1024 bytes and never more than the space left.
						// Example: 2500 bytes are read as 1024, 1024 and 452, and the bar shows
						// 40, 81 and then 100 percent.
						int rb=(totalReadBytes+needBytes<buffer.Length)?needBytes:buffer.Length-totalReadBytes;
						outputBox.Text=String.Concat(outputBox.Text,"Stahuji ",buffer.Length,"B...",Environment.NewLine);
						// Read may return fewer bytes than asked, so totalReadBytes advances by
						// what actually arrived. The loop also stops as soon as closing is set.
						while ((readBytes = httpStreamReader.Read(buffer, totalReadBytes, rb))>0 && !closing)
						{
							totalReadBytes+=readBytes;
							rb=(totalReadBytes+needBytes<buffer.Length)?needBytes:buffer.Length-totalReadBytes;
							progressBar.Value = (int)(((float)totalReadBytes/buffer.Length)*100.0f);
							Application.DoEvents();
							// Stops as soon as the buffer is full, without one more Read call with
							// a zero count.
							if (totalReadBytes>=buffer.Length)break;
						}
						httpStreamReader.Close();
						// Catches both an early end of stream and a loop stopped by closing;
						// either way no file is written.
						if (buffer.Length != totalReadBytes)
						{
							System.Windows.Forms.MessageBox.Show("Nastala chyba při čtení souboru!", "Chyba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
							return false;
						}
					}
					else
					{
						// Délka neudána (např. chunked): číst do konce odpovědi
						MemoryStream memStream = new MemoryStream();
						// Reads until the server closes the stream; the progress bar is not moved
						// in this branch.
						httpStreamReader.BaseStream.CopyTo(memStream);
						httpStreamReader.Close();
						buffer = memStream.ToArray();
					}
					outputBox.Text+="Stahování dokončeno, ukládám soubor...";
					Application.DoEvents();
					// FileMode.Create overwrites any existing file of that name, so running the
					// installer again replaces files already there.
					FileStream outFile = new FileStream(dst,FileMode.Create,FileAccess.Write);
					outFile.Write(buffer,0,buffer.Length);
					outFile.Close();
					outputBox.Text+="Hotovo."+Environment.NewLine;
					Application.DoEvents();
					return true;
				}
				catch (Exception ex)
				{
					outputBox.Text+="Stahování se nezdařilo."+Environment.NewLine;
					Application.DoEvents();
					System.Windows.Forms.MessageBox.Show("Instalace selhala. "+ex.Message, "Chyba instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			catch (Exception ex)
			{
				// Catches anything else, such as an unsupported URI scheme that makes the
				// HttpWebRequest cast throw.
				System.Windows.Forms.MessageBox.Show("Chyba při stahování souboru "+src+": "+ex.Message, "Obecná chyba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return false;
		}

		/// <summary>
		/// Each probe creates one object from an optional assembly: the HTML interop assembly here,
		/// and the WSE assemblies below. If that assembly cannot be loaded, the call throws, and
		/// condCheck reads the throw as "component missing". The type references sit in separate
		/// methods, so the failure appears at the call inside condCheck's try block.
		/// </summary>
		private static void mshtml_test()
		{
			HTMLDocument htmlDocument = new HTMLDocumentClass();
		}
		private static void wse_test()
		{
			Microsoft.Web.Services.UriList uriList = new Microsoft.Web.Services.UriList();
		}
		private static void wse2_test()
		{
			Microsoft.Web.Services2.Pipeline messagepipe = new Microsoft.Web.Services2.Pipeline();
		}

		/// <summary>
		/// Checks a '|'-separated list in which every condition must hold; it stops at the first
		/// one that fails. Unknown tokens leave the result unchanged, so an empty string yields
		/// true. Any parse error shows a message and returns false.
		/// </summary>
		private bool condCheck(String input)
		{
			bool rslt=true;
			try
			{
				foreach (String cond in input.Split('|'))
				{
					outputBox.Text+="Podmínka: "+cond+Environment.NewLine;
					Application.DoEvents();
					if (cond.StartsWith("no-mshtml"))
					{
						try
						{
							// If the probe succeeds, the component is present, so the "no-"
							// condition is false and checking stops at once.
							mshtml_test();
							rslt=false;
							break;
						}
						catch {}
					}
					else if (cond.StartsWith("no-wse") && !cond.StartsWith("no-wse2"))
					{
						try
						{
							wse_test();
							rslt=false;
							break;
						}
						catch {}
					}
					else if (cond.StartsWith("no-wse2"))
					{
						try
						{
							wse2_test();
							rslt=false;
							break;
						}
						catch {}
					}
					else if (cond.StartsWith("no-msiexec"))
					{
						FileInfo msiFile = new FileInfo(String.Concat(Environment.GetFolderPath(Environment.SpecialFolder.System),"\\msiexec.exe"));
						// True only when msiexec.exe is missing from the system folder. install()
						// and uninstall() call this with "no-msiexec" to detect a missing Windows
						// Installer.
						rslt = rslt && !(msiFile.Exists);
					}
					else if (cond.StartsWith("winver"))
					{
						OperatingSystem osInfo = Environment.OSVersion;
						// The format is an operator, a one-digit major version, one separator
						// character and the minor version. Example: "winver>5.0" gives operator
						// ">", major 5, minor 0. Version 5.1 passes, since the majors are equal
						// and 1 > 0.
						String winver = cond.Substring("winver".Length);
						UInt16 winMaj = Convert.ToUInt16(winver.Substring(1,1));
						// The minor part starts at index 3, so a two-digit major such as ">10.0"
						// leaves ".0" here. That fails to convert, and the catch returns false.
						UInt16 winMin = Convert.ToUInt16(winver.Substring(3));
						switch (winver.Substring(0,1))
						{
							case ">":
								rslt = (rslt && (osInfo.Version.Major > winMaj || (osInfo.Version.Major == winMaj && osInfo.Version.Minor > winMin)));
								break;
							case "<":
								rslt = (rslt && (osInfo.Version.Major < winMaj || (osInfo.Version.Major == winMaj && osInfo.Version.Minor < winMin)));
								break;
							case "=":
								rslt = (rslt && (osInfo.Version.Major == winMaj && osInfo.Version.Minor == winMin));
								break;
							default:
								// Any operator other than >, < or = makes the whole condition list
								// fail.
								rslt = false;
								break;
						}
					}
					// Ends the loop as soon as any condition fails, so later conditions are
					// neither logged nor evaluated.
					if (!rslt) break;
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Chyba v definici podmínek: "+ex.Message, "Chyba serveru!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				rslt=false;
			}
			return rslt;
		}

		/// <summary>
		/// Carries out one vOKO:Registry child of a downloaded file, with filePath as the program
		/// to associate. Only actionType "register-extension" is handled, and it requires ext,
		/// typeName and typeDesc. Returns true after calling registerExtension, even if that method
		/// reported a registry error in a message box.
		/// </summary>
		private bool registryAction(String filePath, XmlNode regAction)
		{
			if (regAction.Name!="vOKO:Registry") return false;
			if (regAction.Attributes["actionType"]==null)
			{
				System.Windows.Forms.MessageBox.Show("Chybí atribut \"actionType\" pro \"vOKO:Registry\"!", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			else
			{
				switch (regAction.Attributes["actionType"].InnerText)
				{
					case "register-extension":
						if (regAction.Attributes["ext"]!=null && regAction.Attributes["typeName"]!=null && regAction.Attributes["typeDesc"]!=null)
						{
							outputBox.Text+="Registrace přípony \""+regAction.Attributes["ext"].InnerText+"\"."+Environment.NewLine;
							registerExtension(filePath, regAction.Attributes["ext"].InnerText, regAction.Attributes["typeName"].InnerText, regAction.Attributes["typeDesc"].InnerText);
							return true;
						}
						System.Windows.Forms.MessageBox.Show("Chybné atributy pro <vOKO:Registry actionType=\"register-extension\"/>!", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					default:
						break;
				}
			}
			// Reached after the switch default, when actionType holds any value other than
			// "register-extension".
			System.Windows.Forms.MessageBox.Show("Neplatná hodnota actionType=\""+regAction.Attributes["actionType"].InnerText+"\" pro \"vOKO:Registry\"!", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}
		/// <summary>
		/// Reverses registryAction for an uninstall record by deleting the ".ext" key tree and the
		/// typeName key tree, ignoring errors. It requires the same three attributes as
		/// registryAction, although only ext and typeName are used.
		/// </summary>
		private bool undoRegistryAction(String filePath, XmlNode regAction)
		{
			if (regAction.Name!="vOKO:Registry") return false;
			if (regAction.Attributes["actionType"]==null)
			{
				System.Windows.Forms.MessageBox.Show("Chybí atribut \"actionType\" pro \"vOKO:Registry\"!", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			else
			{
				switch (regAction.Attributes["actionType"].InnerText)
				{
					case "register-extension":
						if (regAction.Attributes["ext"]!=null && regAction.Attributes["typeName"]!=null && regAction.Attributes["typeDesc"]!=null)
						{
							outputBox.Text+="Odregistrace přípony \""+regAction.Attributes["ext"].InnerText+"\"."+Environment.NewLine;
							RegistryKey ClassesRoot = Registry.ClassesRoot;
							try
							{
								ClassesRoot.DeleteSubKeyTree("."+regAction.Attributes["ext"].InnerText);
							}
							catch
							{}
							try
							{
								ClassesRoot.DeleteSubKeyTree(regAction.Attributes["typeName"].InnerText);
							}
							catch
							{}
							return true;
						}
						System.Windows.Forms.MessageBox.Show("Chybné atributy pro <vOKO:Registry actionType=\"register-extension\"/>!", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					default:
						break;
				}
			}
			System.Windows.Forms.MessageBox.Show("Neplatná hodnota actionType=\""+regAction.Attributes["actionType"].InnerText+"\" pro \"vOKO:Registry\"!", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}

		/// <summary>
		/// Fetches license text from src and shows it on the license tab, as RTF when the URL ends
		/// in ".rtf" and as plain text otherwise. Any failure returns false without a message,
		/// using the same proxy fallback as XmlLoad. Before install, the text is kept in the
		/// license field. During install, it is written straight into the install folder.
		/// </summary>
		public bool loadLicense(string src)
		{
			Uri uri;
			try
			{
				try
				{
					uri = new Uri(src);
				}
				catch
				{
					return false;
				}
				HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(uri);
				httpReq.KeepAlive=false;
				httpReq.ContentType="text/plain;";
				httpReq.Method="GET";
				if (proxyBypass) httpReq.Proxy=new WebProxy();
				HttpWebResponse httpResp;
				try
				{
					httpResp = (HttpWebResponse)httpReq.GetResponse();
				}
				catch (System.Net.WebException ex)
				{
					if (ex.Status==System.Net.WebExceptionStatus.ConnectFailure)
					{
						return false;
					}
					else if (!proxyBypass && (ex.Status==System.Net.WebExceptionStatus.NameResolutionFailure || (ex.Status==System.Net.WebExceptionStatus.ProtocolError && httpReq.Proxy!=null && ((WebProxy)httpReq.Proxy).Address!=null)))
					{
						httpReq = (HttpWebRequest)WebRequest.Create(uri);
						httpReq.KeepAlive=false;
						httpReq.ContentType="text/plain;";
						httpReq.Method="GET";
						httpReq.Proxy=new WebProxy();
						try
						{
							httpResp = (HttpWebResponse)httpReq.GetResponse();
							proxyBypass=true;
						}
						catch (System.Net.WebException ex2)
						{
							if (ex2.Status==System.Net.WebExceptionStatus.ConnectFailure) proxyBypass=true;
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				try
				{
					StreamReader sr = new StreamReader(httpResp.GetResponseStream());
					String rslt=sr.ReadToEnd();
					sr.Close();
					sr=null;
					if (installing)
					{
						int index = src.LastIndexOf("/");
						String filename;
						if (index>=0 && index<src.Length-1)
						{
							filename=src.Substring(index+1);
						}
						else
						{
							filename=src;
						}
						// pathBox already holds the install folder, which install() has created
						// before any per-file license is loaded.
						StreamWriter sw = new StreamWriter(pathBox.Text+"\\"+filename);
						sw.Write(rslt);
						sw.Close();
					}
					else
					{
						license=rslt;
					}
					if (src.ToLower().EndsWith(".rtf"))
					{
						richTextBox.Rtf = rslt;
					}
					else
					{
						richTextBox.Text = rslt;
					}
					// The first line of the license is shown in the header label, so the user can
					// see which component's terms are on screen.
					if (richTextBox.Lines.Length>0) labelLic.Text = "Licenční podmínky produktu:"+Environment.NewLine+richTextBox.Lines[0];
					else labelLic.Text = "Licenční podmínky produktu";
					return true;
				}
				catch
				{
					return false;
				}
			}
			catch
			{}
			return false;
		}

		/// <summary>
		/// Runs the manifest in instDoc against the folder chosen in pathBox, building uninstDoc as
		/// it goes. Top-level vOKO:File nodes are handled in document order, and nodes whose cond
		/// fails are skipped. The first error returns false and leaves earlier files, keys and
		/// shortcuts in place. The record is saved to disk by buttonNext_Click, not here.
		/// </summary>
		private bool install()
		{
			uninstDoc = new XmlDocument();
			// The record root uses the same vOKO prefix as the manifest, so element names such as
			// "vOKO:File" match in both documents.
			uninstDoc.LoadXml("<?xml version=\"1.0\" encoding=\"windows-1250\" standalone=\"yes\" ?>"+Environment.NewLine+"<vOKO:UnInstallInformation xmlns:vOKO=\"http://vOKOserver/vOKO/XSD/vOKO/v0100\" />");
			outputBox.Text="";
			String installPath = pathBox.Text;
			uninstDoc.DocumentElement.Attributes.Append(uninstDoc.CreateAttribute("installPath")).InnerText=installPath;
			String group="";

			bool shItems = instDoc.DocumentElement.Attributes["startMenuGroup"]!=null;
			if (instDoc.DocumentElement.Attributes["uninstTypeName"]!=null)
			{
				uninstDoc.DocumentElement.Attributes.Append(uninstDoc.CreateAttribute("uninstTypeName")).InnerText=instDoc.DocumentElement.Attributes["uninstTypeName"].InnerText;
			}
			if (shItems)
			{
				group = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
				// Example: a Programs folder "C:\...\Programs" and startMenuGroup "App" give
				// "C:\...\Programs\App". The Replace call removes the doubled backslash that
				// appears when the attribute starts with "\".
				if (!group.EndsWith("\\")) group+="\\";
				group += instDoc.DocumentElement.Attributes["startMenuGroup"].InnerText;
				group=group.Replace("\\\\", "\\");
				uninstDoc.DocumentElement.Attributes.Append(uninstDoc.CreateAttribute("startMenuGroup")).InnerText=instDoc.DocumentElement.Attributes["startMenuGroup"].InnerText;
			}
			if (!Directory.Exists(installPath))
			{
				try
				{
					Directory.CreateDirectory(installPath);
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Nemohu vytvořit adresář \""+installPath+"\" pro instalaci. "+ex.Message, "Chyba vytváření adresáře!", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}
			if (shItems && !Directory.Exists(group))
			{
				try
				{
					Directory.CreateDirectory(group);
				}
				catch
				{
					System.Windows.Forms.MessageBox.Show("Nemohu vytvořit složku v nabídce start.", "Chyba při vytváření zástupců!", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}
			try
			{
				// Writes the top-level license only if one was loaded on the welcome step. The
				// name is the part after the last '/'. A value ending in '/' becomes
				// "license.txt", and a value with no '/' is used as it is.
				if (license!=null && instDoc.DocumentElement.Attributes["license"]!=null)
				{
					String filename = instDoc.DocumentElement.Attributes["license"].InnerText;
					int index = filename.LastIndexOf("/");
					if (index>=0 && index<filename.Length-1)
					{
						filename = filename.Substring(index+1);
					}
					else if (index>=0)
					{
						filename = "license.txt";
					}
					StreamWriter sw = new StreamWriter(pathBox.Text+"\\"+filename);
					sw.Write(license);
					sw.Close();
				}
				foreach (XmlNode node in instDoc.DocumentElement.ChildNodes)
				{
					if (node.Name=="vOKO:File")
					{
						if (node.Attributes["cond"]==null || condCheck(node.Attributes["cond"].InnerText))
						{
							if (node.Attributes["path"]==null)
							{
								System.Windows.Forms.MessageBox.Show("Chybí atribut \"path\"!", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
								return false;
							}
							outputBox.Text+=node.Attributes["path"].InnerText+Environment.NewLine;
							if (node.Attributes["action"]==null)
							{
								System.Windows.Forms.MessageBox.Show("Chybí atribut \"action\"!", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
								return false;
							}
							if (node.Attributes["license"]!=null)
							{
								// A per-file license is loaded with installing already true, so
								// loadLicense writes it into the install folder while showing it.
								if (!loadLicense(node.Attributes["license"].InnerText))
								{
									System.Windows.Forms.MessageBox.Show("Nepodařilo se načíst licenční ujednání "+node.Attributes["license"].InnerText, "Chyba spojení!", MessageBoxButtons.OK, MessageBoxIcon.Error);
									return false;
								}
								// Shows the license tab and blocks here with DoEvents until the
								// user leaves it. Next on that tab jumps to the progress tab, or
								// the closing flag gets set.
								tabControl.SelectedIndex=1;
								while (tabControl.SelectedIndex==1 && !closing)
								{
									Thread.Sleep(200);
									Application.DoEvents();
								}
							}

							String uri = node.Attributes["path"].InnerText;

							String localName = uri.Substring(uri.LastIndexOf("/")+1);
							// Only "download", "run" and "install" do anything; any other action
							// value is silently skipped and not recorded.
							switch (node.Attributes["action"].InnerText)
							{
								case "download":
										
									String subDir = "";
									if (node.Attributes["subDir"]!=null)
									{
										subDir = node.Attributes["subDir"].InnerText;
									}
									String localPath;
									if (subDir!="")
									{
										// subDir is relative to installPath and is created on
										// demand; only the download action honours it.
										localPath = String.Concat(installPath,"\\",subDir,"\\",localName);
										if (!Directory.Exists(String.Concat(installPath,"\\",subDir)))
										{
											try
											{
												Directory.CreateDirectory(String.Concat(installPath,"\\",subDir));
											}
											catch (Exception ex)
											{
												System.Windows.Forms.MessageBox.Show(String.Concat("Nemohu vytvořit adresář \"", installPath, "\\", subDir, "\" pro instalaci. ",ex.Message), "Chyba vytváření adresáře!", MessageBoxButtons.OK, MessageBoxIcon.Error);
												return false;
											}
										}
									}
									else
									{
										localPath = installPath+"\\"+localName;
									}
									// Collapses doubled backslashes, for example from an
									// installPath that ends in "\", before the path is used for
									// saving, registry values and shortcuts.
									localPath=localPath.Replace("\\\\", "\\");
									if (!downloadFile(uri,localPath)) return false;
									foreach (XmlNode act in node.ChildNodes)
									{
										// Registry children run only after the download succeeds,
										// because the association points at the file just saved.
										if (act.Name=="vOKO:Registry" && !registryAction(localPath, act)) return false;
									}
									// Shortcuts are made only when the node names one. The same
									// Update call is made with false in uninstall() for the same
									// group and file.
									if (node.Attributes["shortcut"]!=null)
									{
										if (shItems)
										{
											// Item in programs
											ShellLinks.Link.Update(group,localPath,node.Attributes["shortcut"].InnerText,true);
										}
										// The desktop shortcut needs the exact attribute text
										// "desktopShortcut" plus a Yes from the user. uninstall()
										// removes it whenever the attribute matches, whatever the
										// user answered here.
										if (node.Attributes["desktopShortcut"]!=null && node.Attributes["desktopShortcut"].InnerText=="desktopShortcut")
										{
											if (System.Windows.Forms.MessageBox.Show("Chcete umístit zástupce "+node.Attributes["shortcut"].InnerText+" na plochu?","Dotaz",MessageBoxButtons.YesNo,MessageBoxIcon.Question)==DialogResult.Yes)
											{
												// Item on desktop
												ShellLinks.Link.Update(Environment.SpecialFolder.DesktopDirectory,localPath,node.Attributes["shortcut"].InnerText,true);
											}
										}
									}
									// Add to unins file
									addUninstItem(node);
									break;
								case "run":
									// The program is saved in the install folder root, ignoring
									// subDir, because uninstall() looks for it there under the
									// same name.
									if (!downloadFile(uri,installPath+"\\"+localName))
									{
										return false;
									}
									outputBox.Text+="Spouštím externí proces..."+Environment.NewLine;
									Application.DoEvents();
									Process p = Process.Start(installPath+"\\"+localName);
									// Polling with 200 ms sleeps and DoEvents keeps the window
									// repainting while the child process runs.
									while (!p.HasExited)
									{
										Application.DoEvents();
										Thread.Sleep(200);
									}
									p.WaitForExit();
									// A non-zero exit code aborts the whole install; the
									// downloaded program stays in the folder.
									if (p.ExitCode!=0)
									{
										outputBox.Text+="Externí proces ukončen s chybovým stavem."+Environment.NewLine;
										Application.DoEvents();
										return false;
									}
									outputBox.Text+="Externí proces ukončen bez chyby."+Environment.NewLine;
									Application.DoEvents();
									// If the node has a vOKO:Uninstall child, the program is kept
									// and recorded so it can run again at uninstall. Otherwise it
									// is deleted once it finishes.
									bool spec=false;
									foreach (XmlNode act in node.ChildNodes)
									{
										spec=spec || act.Name=="vOKO:Uninstall";
									}
									if (spec)
									{
										addUninstItem(node);
									}
									else
									{
										FileInfo file = new FileInfo(installPath+"\\"+localName);
										file.Delete();
									}
									break;
								case "install":
									// condCheck("no-msiexec") is true when msiexec.exe is missing
									// from the system folder.
									if (condCheck("no-msiexec"))
									{
										System.Windows.Forms.MessageBox.Show("Není k dispozici instalační služba Windows (Windows Installer)!", "Chyba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
										return false;
									}
									if (!downloadFile(uri,installPath+"\\"+localName))
									{
										return false;
									}
									outputBox.Text+="Spouštím externí instalaci..."+Environment.NewLine;
									Application.DoEvents();
									String mfile = String.Concat(Environment.GetFolderPath(Environment.SpecialFolder.System),"\\msiexec.exe");
									// "/i" installs the package; the path is quoted so spaces in
									// the install folder survive.
									Process p2 = Process.Start(mfile,String.Concat("/i \"",installPath,"\\",localName,"\""));
									while (!p2.HasExited)
									{
										Application.DoEvents();
										Thread.Sleep(200);
									}
									p2.WaitForExit();
									if (p2.ExitCode!=0)
									{
										outputBox.Text+="Externí instalace ukončena s chybovým stavem."+Environment.NewLine;
										Application.DoEvents();
										return false;
									}
									outputBox.Text+="Externí instalace ukončena bez chyby."+Environment.NewLine;
									Application.DoEvents();
									addUninstItem(node);
									break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Nastala chyba při instalaci. "+ex.Message, "Chyba instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

		private void addUninstItem(XmlNode node)
		{
			if (node.Name=="vOKO:File")
			{
				XmlNode f = uninstDoc.DocumentElement.AppendChild(uninstDoc.CreateElement("vOKO","File", uninstDoc.DocumentElement.GetNamespaceOfPrefix("vOKO")));
				if (node.Attributes["action"]!=null) f.Attributes.Append(uninstDoc.CreateAttribute("action")).InnerText=node.Attributes["action"].InnerText;
				if (node.Attributes["shortcut"]!=null) f.Attributes.Append(uninstDoc.CreateAttribute("shortcut")).InnerText=node.Attributes["shortcut"].InnerText;
				if (node.Attributes["desktopShortcut"]!=null) f.Attributes.Append(uninstDoc.CreateAttribute("desktopShortcut")).InnerText=node.Attributes["desktopShortcut"].InnerText;
				if (node.Attributes["subDir"]!=null) f.Attributes.Append(uninstDoc.CreateAttribute("subDir")).InnerText=node.Attributes["subDir"].InnerText;
				if (node.Attributes["path"]!=null)
				{
					String filename = node.Attributes["path"].InnerText;
					filename = filename.Substring(filename.LastIndexOf("/")+1);
					f.Attributes.Append(uninstDoc.CreateAttribute("path")).InnerText=filename;
				}
				if (node.Attributes["license"]!=null)
				{
					String filename = node.Attributes["license"].InnerText;
					filename = filename.Substring(filename.LastIndexOf("/")+1);
					f.Attributes.Append(uninstDoc.CreateAttribute("license")).InnerText=filename;
				}
				foreach (XmlNode act in node.ChildNodes)
				{
					if (act.NodeType==XmlNodeType.Element)
					{
						// The child keeps its qualified name and is created in the namespace its
						// prefix maps to in the manifest, so names like "vOKO:Registry" match in
						// uninstall().
						XmlNode t = uninstDoc.CreateElement(act.Name, act.GetNamespaceOfPrefix(act.Prefix));
						foreach (XmlAttribute attr in act.Attributes)
						{
							t.Attributes.Append(uninstDoc.CreateAttribute(attr.Name)).InnerText=attr.InnerText;
						}
						f.AppendChild(t);
					}
				}
			}
		}

		/// <summary>
		/// Reverses a record loaded into instDoc. For each vOKO:File it deletes the license, runs
		/// any vOKO:Uninstall programs, then undoes the file's action. Most deletions ignore
		/// errors, but a failed registry undo, a missing msiexec or a failed msiexec /x returns
		/// false. The Start menu group is removed last.
		/// </summary>
		private bool uninstall()
		{
			outputBox.Text="";
			String installPath;
			if (instDoc.DocumentElement.Attributes["installPath"]==null)
			{
				// Without an installPath attribute, the record is assumed to sit with uninst.exe
				// in the install folder, so the running executable's folder is used.
				installPath=(Application.StartupPath+"\\").Replace("\\\\", "\\");
			}
			else
			{
				installPath = (instDoc.DocumentElement.Attributes["installPath"].InnerText+"\\").Replace("\\\\", "\\");
			}
			String group="";
			bool shItems = instDoc.DocumentElement.Attributes["startMenuGroup"]!=null;
			if (shItems)
			{
				group = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
				if (!group.EndsWith("\\")) group+="\\";
				group += instDoc.DocumentElement.Attributes["startMenuGroup"].InnerText;
				group=group.Replace("\\\\", "\\");
			}
			try
			{
				foreach (XmlNode node in instDoc.DocumentElement.ChildNodes)
				{
					if (node.Name=="vOKO:File")
					{
						if (node.Attributes["path"]==null)
						{
							System.Windows.Forms.MessageBox.Show("Chybí atribut \"path\"!", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
							return false;
						}
						outputBox.Text+=node.Attributes["path"].InnerText+Environment.NewLine;
						if (node.Attributes["action"]==null)
						{
							System.Windows.Forms.MessageBox.Show("Chybí atribut \"action\"!", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
							return false;
						}
						if (node.Attributes["license"]!=null)
						{
							try
							{
								FileInfo fileInf = new FileInfo(installPath+"\\"+node.Attributes["license"].InnerText);
								fileInf.Delete();
							}
							catch {}
						}

						String uri = node.Attributes["path"].InnerText;

						foreach (XmlNode act in node.ChildNodes)
						{
							// Only "run" is handled. The recorded program starts from the install
							// folder with optional params, and its exit code is ignored.
							if (act.Name=="vOKO:Uninstall" && act.Attributes["action"]!=null)
							{
								switch (act.Attributes["action"].InnerText)
								{
									case "run":
										Process p;
										if (act.Attributes["params"]!=null)
										{
											p = Process.Start(installPath+"\\"+uri,act.Attributes["params"].InnerText);
										}
										else
										{
											p = Process.Start(installPath+"\\"+uri);
										}
										while (!p.HasExited)
										{
											Application.DoEvents();
											Thread.Sleep(200);
										}
										p.WaitForExit();
										break;
									default:
										break;
								}
							}
						}

						switch (node.Attributes["action"].InnerText)
						{
							case "download":
								
								String subDir = "";
								if (node.Attributes["subDir"]!=null)
								{
									subDir = node.Attributes["subDir"].InnerText;
								}
								String localPath;
								if (subDir!="")
								{
									localPath = String.Concat(installPath,"\\",subDir,"\\",uri);
									if (!Directory.Exists(String.Concat(installPath,"\\",subDir)))
									{
										// A missing subDir folder skips the whole node, including
										// its registry undo, shortcut removal and file deletion.
										continue;
									}
								}
								else
								{
									localPath = installPath+"\\"+uri;
								}
								localPath=localPath.Replace("\\\\", "\\");
								foreach (XmlNode act in node.ChildNodes)
								{
									// The program path passed here is the one the association was
									// written for, but undo only deletes the keys by name.
									if (act.Name=="vOKO:Registry" && !undoRegistryAction(localPath, act)) return false;
								}
								if (node.Attributes["shortcut"]!=null)
								{
									if (shItems)
									{
										// Item in programs
										ShellLinks.Link.Update(group,localPath,node.Attributes["shortcut"].InnerText,false);
									}
									// The same attribute test as in install() decides whether a
									// desktop shortcut is removed.
									if (node.Attributes["desktopShortcut"]!=null && node.Attributes["desktopShortcut"].InnerText=="desktopShortcut")
									{
										// Item on desktop
										ShellLinks.Link.Update(Environment.SpecialFolder.DesktopDirectory,localPath,node.Attributes["shortcut"].InnerText,false);
									}
								}
								try
								{
									FileInfo file = new FileInfo(localPath);
									file.Delete();
									outputBox.Text+="Soubor "+localPath+" smazán."+Environment.NewLine;
								}
								catch {}
								Application.DoEvents();
								break;
							case "run":
								try
								{
									FileInfo file = new FileInfo(installPath+"\\"+uri);
									file.Delete();
									outputBox.Text+="Soubor "+installPath+"\\"+uri+" smazán."+Environment.NewLine;
								}
								catch {}
								Application.DoEvents();
								break;
							case "install":
								// Windows Installer packages may be shared, so they are removed
								// only on a Yes. On No, both the product and the package file are
								// left.
								if (System.Windows.Forms.MessageBox.Show("Během instalace byla nainstalována komponenta "+uri+". Její odinstalace může způsobit nefunkčnost jiných programů. Pokud víte, že už není dále potřeba, můžete ji bez problémů odstranit. Chcete ji odinstalovat?","Dotaz",MessageBoxButtons.YesNo,MessageBoxIcon.Question)==DialogResult.Yes)
								{
									if (condCheck("no-msiexec"))
									{
										System.Windows.Forms.MessageBox.Show("Není k dispozici instalační služba Windows (Windows Installer)!", "Chyba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
										return false;
									}
									outputBox.Text+="Spouštím externí instalaci..."+Environment.NewLine;
									Application.DoEvents();
									String mfile = String.Concat(Environment.GetFolderPath(Environment.SpecialFolder.System),"\\msiexec.exe");
									// "/x" uninstalls the product from the package file kept from
									// install time; the package is deleted only after a zero exit
									// code.
									Process p = Process.Start(mfile,String.Concat("/x \"",installPath,"\\",uri,"\""));
									while (!p.HasExited)
									{
										Application.DoEvents();
										Thread.Sleep(200);
									}
									p.WaitForExit();
									if (p.ExitCode!=0)
									{
										outputBox.Text+="Externí instalace ukončena s chybovým stavem."+Environment.NewLine;
										Application.DoEvents();
										return false;
									}
									FileInfo file = new FileInfo(installPath+"\\"+uri);
									file.Delete();
									outputBox.Text+="Externí instalace ukončena bez chyby."+Environment.NewLine;
									outputBox.Text+="Soubor "+installPath+"\\"+uri+" smazán."+Environment.NewLine;
									Application.DoEvents();
								}
								break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Nastala chyba při odinstalaci. "+ex.Message, "Chyba instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			// The group must be non-empty. An empty name would make group equal the Programs
			// folder itself, and the recursive delete would then remove every program shortcut.
			if (shItems && instDoc.DocumentElement.Attributes["startMenuGroup"].InnerText!="" && Directory.Exists(group))
			{
				// Delete group
				try
				{
					Directory.Delete(group,true);
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Nemohu smazat složku z nabídky start. "+ex.Message, "Chyba mazání adresáře!", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
				outputBox.Text+="Smazáni zástupci z nabídky start."+Environment.NewLine;
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Runs before the form is shown. It reads instUrl from the entry assembly's
		/// "vOKOinstaller.config" resource and fills in the default target folder.
		/// </summary>
		private void installForm_Load(object sender, System.EventArgs e)
		{
			proxyBypass=false;
			System.Resources.ResourceManager resManager = new System.Resources.ResourceManager("vOKOinstaller.config", System.Reflection.Assembly.GetEntryAssembly());
			instUrl = resManager.GetString("instUrl");
			resManager.ReleaseAllResources();
			try
			{
				// Reading special folders can throw SecurityException; the message shown in the
				// catch suggests copying the installer to a local disk first.
				pathBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)+"\\vOKO-2007";
				folderBrowserDialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			}
			catch (System.Security.SecurityException)
			{
				labelFinal.Text = "Nedostatečná oprávnění."+Environment.NewLine+"Pokud spouštíte instalátor aplikace vOKO-2007 ze sítě, zkuste ho nejdříve uložit na lokální disk.";
				tabControl.SelectedIndex=4;
				// Unhooking Closing lets the user quit from the error page without the "really
				// quit?" prompt.
				this.Closing-=new System.ComponentModel.CancelEventHandler(this.installForm_Closing);
			}
		}

		/// <summary>
		/// Starts an uninstall on first activation in uninstall mode. The handler removes itself
		/// first, so reactivating the window or showing a message box cannot start it again.
		/// </summary>
		private void installForm_Activated(object sender, System.EventArgs e)
		{
			this.Activated -= new System.EventHandler(this.installForm_Activated);
			if (uninstallPath!=null)
			{
				try
				{
					XmlLoad(uninstallPath, ref instDoc);
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Chyba při načítání odinstalačního souboru: "+ex.Message, "Chyba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
					this.Close();
					return;
				}
				// Rejects any file whose root is not an uninstall record, such as an install
				// manifest passed by mistake.
				if (instDoc.DocumentElement.Name != "vOKO:UnInstallInformation")
				{
					System.Windows.Forms.MessageBox.Show("Chyba při načítání řídícího souboru instalace: Neplatné jméno kořenového elementu.", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
					this.Close();
					return;
				}
				if (System.Windows.Forms.MessageBox.Show("Opravdu chcete tuto aplikaci odinstalovat?","Pozor!",MessageBoxButtons.YesNo, MessageBoxIcon.Question)==DialogResult.Yes)
				{
					try
					{
						this.Focus();
					}
					catch {}
					// The progress tab appears with Close disabled, because uninstallPath is
					// non-null.
					this.tabControl.SelectedIndex=3;
					if (uninstall())
					{
						RegistryKey LocalMachine = Registry.LocalMachine;
						// "vOKO" is the default Add/Remove Programs key name, used when the record
						// has no uninstTypeName.
						String typename = "vOKO";
						if (instDoc.DocumentElement.Attributes["uninstTypeName"]!=null && instDoc.DocumentElement.Attributes["uninstTypeName"].InnerText!="")
						{
							typename = instDoc.DocumentElement.Attributes["uninstTypeName"].InnerText;
						}
						try
						{
							LocalMachine.DeleteSubKeyTree("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\"+typename);
						}
						catch {}

						try
						{
							FileInfo fileInf = new FileInfo(uninstallPath);
							fileInf.Delete();
						}
						catch {}
						labelFinal.Text="Odinstalace byla dokončena.";

						try
						{
							// The executable's own deletion is tried and errors are ignored; the
							// batch file below also retries this deletion.
							FileInfo fileInf = new FileInfo(Application.ExecutablePath);
							fileInf.Delete();
						}
						catch {}

						// installPath is read without a null check here; the attribute is always
						// written by install().
						String path = (instDoc.DocumentElement.Attributes["installPath"].InnerText+"\\").Replace("\\\\", "\\");
						if (Directory.Exists(path))
						{
							try
							{
								Directory.Delete(path, true);
							}
							catch
							{
								// vytvořit dávkový soubor, který adresář smaže, až aplikace skončí
								String tempFilePath = Environment.ExpandEnvironmentVariables("%TEMP%");
								// ExpandEnvironmentVariables returns unknown variables unchanged,
								// so an equal result means TEMP is not set; TMP is tried next,
								// then the drive root.
								if (tempFilePath=="%TEMP%") tempFilePath = Environment.ExpandEnvironmentVariables("%TMP%");
								if (tempFilePath=="%TMP%") tempFilePath="\\";
								tempFilePath+="\\voko-uninstall.bat";
								StreamWriter wr = new StreamWriter(tempFilePath);
								String subc = "rmdir /S /Q";
								String par = "2> nul > nul";
								// Win32Windows is the older Windows family, which gets "deltree
								// /Y" with only standard output redirected. Other platforms use
								// "rmdir /S /Q" and silence both output streams.
								if (Environment.OSVersion.Platform==PlatformID.Win32Windows) {subc = "deltree /Y";par="> nul";}
								// Placeholders: {0} install folder, {1} the batch file, {2} delete
								// command, {3} this executable, {4} redirection. The script loops
								// until the executable can be deleted after this process exits,
								// then loops until the folder is gone, and finally deletes itself.
								wr.Write(String.Format(
									String.Concat(
										"@echo off",Environment.NewLine,
										"echo Waiting for application shutdown...",Environment.NewLine,
										":delloop1",Environment.NewLine,
										"del \"{3}\" {4}",Environment.NewLine,
										"if exist \"{3}\" goto delloop1",Environment.NewLine,
										":delloop2",Environment.NewLine,
										"{2} \"{0}\" {4}",Environment.NewLine,
										"if exist \"{0}\" goto delloop2",Environment.NewLine,
										"echo Done...",Environment.NewLine,
										"del \"{1}\""
										),
									path,
									tempFilePath,
									subc,
									Application.ExecutablePath,
									par));
								wr.Close();
								// uninstallPath is reused to hold the script path, and deleteStuff
								// tells the Closing handler to start it.
								uninstallPath = tempFilePath;
								deleteStuff=true;
							}
						}
					}
					else
					{
						labelFinal.Text="Odinstalace se nezdařila.";
					}
				}
				else
				{
					labelFinal.Text="Odinstalace byla přerušena.";
				}
				this.tabControl.SelectedIndex=4;
			}
		}

		/// <summary>
		/// The chosen folder replaces pathBox completely, so the default "vOKO-2007" subfolder is
		/// not added back.
		/// </summary>
		private void browseButton_Click(object sender, System.EventArgs e)
		{
			if (this.folderBrowserDialog.ShowDialog()==DialogResult.OK)
			{
				pathBox.Text = folderBrowserDialog.SelectedPath;
			}
		}

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Moves the wizard forward. On tab 0 it loads and checks the manifest, then shows the
		/// license or skips to settings. On tab 1 it returns to progress during an install, or
		/// otherwise goes to settings. On tab 2 it runs install() and, on success, writes the
		/// uninstall data. Tab 4 is always shown at the end, except when writing the uninstall data
		/// fails.
		/// </summary>
		private void buttonNext_Click(object sender, System.EventArgs e)
		{
			if (tabControl.SelectedIndex == 0)
			{
				#region Načíst informace o aplikaci
				try
				{
					XmlLoad(instUrl, ref instDoc);
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Chyba při načítání řídícího souboru instalace: "+ex.Message, "Chyba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				// Rejects documents whose root is not "vOKO:InstallInformation", for example an
				// uninstall record placed at instUrl.
				if (instDoc.DocumentElement.Name != "vOKO:InstallInformation")
				{
					System.Windows.Forms.MessageBox.Show("Chyba při načítání řídícího souboru instalace: Neplatné jméno kořenového elementu.", "Chyba konfigurace instalace!", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				if (instDoc.DocumentElement.Attributes["license"]!=null)
				{
					if (!loadLicense(instDoc.DocumentElement.Attributes["license"].InnerText))
					{
						System.Windows.Forms.MessageBox.Show("Nepodařilo se načíst licenční ujednání "+instDoc.DocumentElement.Attributes["license"].InnerText, "Chyba spojení!", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					tabControl.SelectedIndex+=1;
				}
				else
				{
					// Without a top-level license, the license tab is skipped and the settings tab
					// is shown.
					tabControl.SelectedIndex+=2;
				}
				#endregion
			}
			else if (tabControl.SelectedIndex==1)
			{
				if (installing)
				{
					// During an install, the license tab was opened by install(). Moving to tab 3
					// ends its wait loop so the install continues.
					tabControl.SelectedIndex+=2;
				}
				else
				{
					tabControl.SelectedIndex+=1;
				}
			}
			else if (tabControl.SelectedIndex==2)
			{
				// Spustit instalaci
				tabControl.SelectedIndex+=1;
				// installing must be true before install() so per-file licenses are written to
				// disk and handled through the progress tab.
				installing=true;
				if (install())
				{
					labelFinal.Text="Instalace úspěšně dokončena.";
					// Registrace informací o odinstalaci
					String typename = null;
					String typedesc = null;
					if (instDoc.DocumentElement.Attributes["uninstTypeName"]!=null && instDoc.DocumentElement.Attributes["uninstTypeName"].InnerText!="")
					{
						typename = instDoc.DocumentElement.Attributes["uninstTypeName"].InnerText;
					}
					if (instDoc.DocumentElement.Attributes["uninstTypeDesc"]!=null && instDoc.DocumentElement.Attributes["uninstTypeDesc"].InnerText!="")
					{
						typedesc = instDoc.DocumentElement.Attributes["uninstTypeDesc"].InnerText;
					}
					try
					{
						// The Add/Remove Programs key, uninst.xml and uninst.exe are all written
						// only when both uninstTypeName and uninstTypeDesc are non-empty.
						if (typename!=null && typedesc!=null)
						{
							String subkeyname = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
							subkeyname+=typename;
							RegistryKey LocalMachine = Registry.LocalMachine;
							try
							{
								LocalMachine.DeleteSubKeyTree(subkeyname);
							}
							catch {}
							RegistryKey Uninst = LocalMachine.CreateSubKey(subkeyname);
							Uninst.SetValue("DisplayName",typedesc);
							Uninst.SetValue("UninstallString",String.Concat("\"",pathBox.Text,"\\uninst.exe\" --uninstall \"",pathBox.Text,"\\uninst.xml\""));
							Uninst.Close();
							uninstDoc.Save(pathBox.Text+"\\uninst.xml");
							FileInfo thisInfo = new FileInfo(Application.ExecutablePath);
							// The running installer is copied as uninst.exe, so the same program
							// handles uninstall mode; true overwrites a copy left by an earlier
							// install.
							thisInfo.CopyTo(pathBox.Text+"\\uninst.exe",true);
						}
					}
					catch (Exception ex2)
					{
						System.Windows.Forms.MessageBox.Show("Zápis odinstalačních informací se nezdařil. "+ex2.Message, "Chyba!", MessageBoxButtons.OK, MessageBoxIcon.Error);
						// Returning here skips the jump to tab 4, so the form stays on the
						// progress tab after the message box.
						return;
					}
				}
				else
				{
					labelFinal.Text="Instalace se nezdařila.";
				}
				tabControl.SelectedIndex=4;
			}
		}

		/// <summary>
		/// Back from the license tab goes to welcome unless an install is running. Back from
		/// settings goes to welcome in two steps, skipping the license tab.
		/// </summary>
		private void buttonPrev_Click(object sender, System.EventArgs e)
		{
			if (tabControl.SelectedIndex == 1)
			{
				if (!installing) tabControl.SelectedIndex-=1;
			}
			else if (tabControl.SelectedIndex==2)
			{
				tabControl.SelectedIndex-=2;
			}
		}

		private void outputBox_TextChanged(object sender, System.EventArgs e)
		{
			// Autoscroll
			outputBox.SelectionStart = outputBox.Text.Length;
			// Putting the caret at the end before scrolling keeps the newest appended line
			// visible.
			outputBox.ScrollToCaret();
		}

		/// <summary>
		/// Sets each tab's button state and text. The license tab relabels Next and Close as agree
		/// and disagree, and disagree closes the form. The progress tab allows Close only in
		/// install mode. Focus then moves to Next if it is enabled, or otherwise to Close.
		/// </summary>
		private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			switch (tabControl.SelectedIndex)
			{
				case 0:
					this.buttonPrev.Enabled=false;
					this.buttonNext.Enabled=true;
					this.buttonClose.Enabled=true;
					this.buttonPrev.Text = "<- Zpět";
					this.buttonNext.Text = "Dále ->";
					this.buttonClose.Text = "Konec";
					break;
				case 1:
					// During an install this tab is a per-file license, so Back is disabled and
					// only agree or quit remain.
					this.buttonPrev.Enabled=!installing;
					this.buttonNext.Enabled=true;
					this.buttonClose.Enabled=true;
					this.buttonPrev.Text = "<- Zpět";
					this.buttonNext.Text = "Souhlasím";
					this.buttonClose.Text = "Nesouhlasím";
					break;
				case 2:
					this.buttonPrev.Enabled=true;
					this.buttonNext.Enabled=true;
					this.buttonClose.Enabled=true;
					this.buttonPrev.Text = "<- Zpět";
					this.buttonNext.Text = "Dále ->";
					this.buttonClose.Text = "Konec";
					break;
				case 3:
					this.buttonPrev.Enabled=false;
					this.buttonNext.Enabled=false;
					this.buttonClose.Enabled=(uninstallPath==null);
					this.buttonPrev.Text = "<- Zpět";
					this.buttonNext.Text = "Dále ->";
					this.buttonClose.Text = "Konec";
					break;
				case 4:
					this.buttonPrev.Enabled=false;
					this.buttonNext.Enabled=false;
					this.buttonClose.Enabled=true;
					this.buttonPrev.Text = "<- Zpět";
					this.buttonNext.Text = "Dále ->";
					this.buttonClose.Text = "Konec";
					break;
			}
			try
			{
				if (buttonNext.Enabled)
				{
					buttonNext.Focus();
				}
				else
				{
					buttonClose.Focus();
				}
			}
			catch {}
		}

		/// <summary>
		/// Before the end tab in install mode, asks for confirmation and cancels the close on No.
		/// Uninstall mode closes without asking.
		/// </summary>
		private void installForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (tabControl.SelectedIndex != 4 && uninstallPath==null)
			{
				if (System.Windows.Forms.MessageBox.Show("Opravdu chcete instalaci předčasně ukončit?","Konec instalace!",MessageBoxButtons.YesNo,MessageBoxIcon.Question)==DialogResult.No)
				{
					e.Cancel=true;
					return;
				}
			}
			// Setting closing lets any running download or license wait loop stop.
			closing=true;
			if (deleteStuff)
			{
				try
				{
					// Starts the cleanup script; it keeps retrying until this process has exited
					// and released its executable and folder.
					Process.Start(uninstallPath);
				}
				catch {}
			}
		}
	}
}
