/*
 * Looks up a file through the office service to report who has it checked out, or to class it as
 * unversioned, versioned or checked out. Each class is cached per key in a static dictionary, so
 * repeat calls skip the service unless refresh is passed.
 */
namespace SolsaRio
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Web;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using AddinExpress.MSO;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Galsator.Common.Rest.Service;
    using SolsaRio.Views;
    using Redemption;
    using Galsator.Common.Rest.Model;
    using Galsator.Common.Helpers;
	internal class Version
	{
		/// <summary>
		/// Entries are never removed, only overwritten when refresh is passed.
		/// </summary>
		private static Dictionary<string, Status> statusCache = new Dictionary<string, Status>();

        public static string getCheckedOutByDisplayName(IOfficeService officeService, string fileId)
        {
            var selectedFile = officeService.GetFile(fileId, false);
            if (selectedFile != null)
            {
                return selectedFile.CheckedOutBy;
            }
            else
            {
                // A missing file yields an empty string, not null.
                return "";
            }
        }

        public static Status getVersionStatus(IOfficeService officeService, string uniqueKey, bool refresh = false)
        {
            Status status;
            // The service is called when the key is absent or refresh is true.
            if (!statusCache.ContainsKey(uniqueKey) | refresh)
            {
                var selectedFile = officeService.GetFile(uniqueKey, false);

                if (selectedFile is null)
                {
                    status = Status.Unversioned;
                }
                else if (selectedFile.CheckedOutBy is null)
                {
                    status = Status.Versioned;
                }
                else
                {
                    // Any non-null CheckedOutBy, even the current user's, counts as checked out by
                    // another.
                    status = Status.CheckedOutByOther;
                }

                if (statusCache.ContainsKey(uniqueKey))
                {
                    statusCache[uniqueKey] = status;
                }
                else
                {
                    statusCache.Add(uniqueKey, status);
                }
            }

            // The key is always present here, so this returns the stored or cached status.
            statusCache.TryGetValue(uniqueKey, out status);
            return status;
        }
    }
}
