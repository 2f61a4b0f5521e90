/*
 * An installer that setup tooling finds through RunInstaller(true). Commit only passes through to
 * the base Installer, and the designer container is created in the constructor and disposed with
 * the installer.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;

namespace SolsaRio
{
	// Allows runtime actions to be taken around installation and uninstallation of the Add-in.
	[RunInstaller(true)]
	public class Registration : System.Configuration.Install.Installer
	{
		private System.ComponentModel.IContainer components = null;

		public Registration()
		{
			InitializeComponent();
		}

		public override void Commit(IDictionary savedState)
		{
			base.Commit (savedState);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
