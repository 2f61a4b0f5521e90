/*
 * Merges setup parameters into the stored user settings and registers a browser emulation mode for
 * several Office executables, all during the installer's Commit step. Install and Uninstall only
 * defer to the base Installer. Exceptions during Commit are passed to Global.HandleError instead
 * of propagating.
 */
using Galsator.Common.Helpers;
using Microsoft.Win32;

using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;

namespace SetupLibrary
{

    [RunInstaller(true)]
    public class SetupLibrary : Installer
	{
		public SetupLibrary()
		{
        }

        public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);
		}

		public override void Commit(IDictionary savedState)
		{
			base.Commit(savedState);

			try
			{
                string urlValue = Context.Parameters["urlValue"];
                string urlEditValue = Context.Parameters["urlEditValue"];
				string ssoAuthentication = Context.Parameters["ssoAuthen"];

				UserSettings userSetting = UserSettings.getInstance(false);

				// With neither a parameter nor a stored URL, the URL is forced editable so one can
				// be entered later.
				if (string.IsNullOrEmpty(urlValue) && string.IsNullOrEmpty(userSetting.Url))
				{
					urlEditValue = "True";
				}

                // Empty parameters keep stored values; for example, urlEditValue "False" clears
                // UrlEditable, while an empty value leaves it unchanged.
                userSetting.Url = string.IsNullOrEmpty(urlValue) ? userSetting.Url : urlValue;
				userSetting.UrlEditable = string.IsNullOrEmpty(urlEditValue) ? userSetting.UrlEditable : Convert.ToBoolean(urlEditValue);
				userSetting.save(true);

				setBrowserCompatibility();
			}
			catch (Exception ex)
			{
				Global.HandleError(ex);
			}
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);
		}

		public void setBrowserCompatibility()
		{
			int browserVer;
			// Reads the engine version from a throwaway WebBrowser control.
			using (var ieCompat = new WebBrowser())
				browserVer = ieCompat.Version.Major;

			// Version 11 or higher maps to 11001, and anything below 8 maps to 7000.
			int regVal;

			// set the appropriate IE version
			if (browserVer >= 11)
				regVal = 11001;
			else if (browserVer == 10)
				regVal = 10001;
			else if (browserVer == 9)
				regVal = 9999;
			else if (browserVer == 8)
				regVal = 8888;
			else
				regVal = 7000;

			// This is a per-user key, and existing values are never overwritten.
			using (RegistryKey Key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", RegistryKeyPermissionCheck.ReadWriteSubTree))
			{
				if (Key.GetValue("WINWORD.EXE") == null)
				{
					Key.SetValue("WINWORD.EXE", regVal, RegistryValueKind.DWord);
				}

				if (Key.GetValue("POWERPNT.EXE") == null)
				{
					Key.SetValue("POWERPNT.EXE", regVal, RegistryValueKind.DWord);
				}

				if (Key.GetValue("EXCEL.EXE") == null)
				{
					Key.SetValue("EXCEL.EXE", regVal, RegistryValueKind.DWord);
				}

				if (Key.GetValue("OUTLOOK.EXE") == null)
				{
					Key.SetValue("OUTLOOK.EXE", regVal, RegistryValueKind.DWord);
				}

			}
		}
	}
}
