/*
 * Turns an Outlook mail item into an upload package. translate saves the mail as a .msg in the
 * working path's subfolder, converts it to .eml with Redemption and fills a FileObject's email
 * fields from the .eml. addToFolder then hands the result to Controller.InsertFile, which reads
 * the file from that subfolder by name. Subjects with non-ASCII characters are first saved as
 * Unicode .msg files named after the raw subject; if that fails, the subject is cut down to ASCII
 * letters, digits and spaces and saved again. The static failedUnicodeUpload set carries a failed
 * subject to the next isUnicodeChecker call.
 */
using System;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using Galsator.Common.Rest.Model;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using log4net;
using Galsator.Common.Rest.Service;
using Galsator.Common.Utility;
using FileObject = Galsator.Common.Rest.Model.FileObject;
using FolderObject = Galsator.Common.Rest.Model.FolderObject;
using Galsator.Common.Helpers;
using static Galsator.Common.Utility.FileTransferManager;
using Redemption;
using System.Text.RegularExpressions;

namespace SolsaRio.Manager
{
    class MailManager
    {
        const string EML = "eml";
        const string MSG = "msg";
        const string EMPTY_SUBJECT = "No Subject";
        private Controller controller;
        private IOfficeService officeService;

        public MailManager(IOfficeService officeService)
        {
            this.officeService = officeService;
            controller = new Controller(officeService);
        }

        /// <summary>
        /// Returns null after reporting the error if translation or upload preparation fails. A COM
        /// error mentioning StgOpenStorage asks the user to retry, any other COM error gets a
        /// generic message, and other exceptions go only to HandleError.
        /// </summary>
        public CreateFileUploadInfo addToFolder(Microsoft.Office.Interop.Outlook.MailItem item, FolderObject folder)
        {
            try
            {
                string errorMessage = string.Empty;
                FileObject file = translate(item);
                file.FolderId = folder.Id;
                string documentName = file.Name;

                // documentName is the translated name, the subject plus the configured email
                // format, and InsertFile looks for that name in the working subfolder.
                return controller.InsertFile(file, ref documentName, ref errorMessage);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                string message = ex.Message;
                if (message.Contains("StgOpenStorage"))
                {
                    Galsator.Common.Helpers.Global.ShowError("There was a problem uploading this document. Please try again.", ex);
                }
                else if (ex != null)
                {
                    Galsator.Common.Helpers.Global.ShowError("The file could not be uploaded. See logs for more details", ex);
                }
                else
                {
                    Galsator.Common.Helpers.Global.HandleError(ex);
                }
            }
            catch (System.Exception ex)
            {
                Galsator.Common.Helpers.Global.HandleError(ex);
            }
            return null;
        }

        /// <summary>
        /// Writes path.msg, Unicode or not as isUni says, then converts it to path.eml. The .msg
        /// must exist before the conversion, so the order matters. Exceptions from SaveAs reach the
        /// caller; conversion errors do not.
        /// </summary>
        public static void saveTempFiles(MailItem mailItem, string path, bool isUni)
        {
            string path_msg = path + "." + MSG;
            string path_eml = path + "." + EML;

            // SaveAs MSG to file system
            if (isUni)
                mailItem.SaveAs(path_msg, OlSaveAsType.olMSGUnicode);
            else
                mailItem.SaveAs(path_msg, OlSaveAsType.olMSG);


            convertMsgFileToEmlFile(path_msg, path_eml);
        }
        /// <summary>
        /// Holds subjects whose Unicode save failed. isUnicodeChecker removes an entry the first
        /// time it sees that subject again, so the fallback applies once per failure. The set is
        /// static and shared by all MailManager instances.
        /// </summary>
        static HashSet<string> failedUnicodeUpload = new HashSet<string>();
        /// <summary>
        /// Returns null when no msg file could be written. Non-Unicode subjects keep only letters,
        /// digits and spaces, e.g. "Re: Q3!" becomes "Re Q3". A null or blank subject, or one
        /// that keeps nothing, becomes "No Subject".
        /// </summary>
        private FileObject translate(Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            var modifiedSubject = EMPTY_SUBJECT;
            // A Unicode subject is kept as is. Any other subject goes through the same ASCII
            // filter that both fallbacks below use.
            bool isUni = isUnicodeChecker(mailItem.Subject);

            if (isUni)
                modifiedSubject = mailItem.Subject;
            else if (!string.IsNullOrWhiteSpace(mailItem.Subject))
            {
                modifiedSubject = Regex.Replace(mailItem.Subject, @"[^ 0-9a-zA-Z]+", "");
                if (string.IsNullOrWhiteSpace(modifiedSubject)) modifiedSubject = EMPTY_SUBJECT;
            }

            string pathDir = Galsator.Common.Helpers.Global.WorkingPath + "Galsator\\";
            string path = pathDir + toFileName(modifiedSubject);

            //save out the MsgMail to .msg and .eml format.
            try
            {
                saveTempFiles(mailItem, path, isUni);
            }
            catch (System.Runtime.InteropServices.ExternalException e)
            {
                Galsator.Common.Helpers.Global.HandleError(e);
                if(isUni)
                {
                    isUni = false;
                    failedUnicodeUpload.Add(modifiedSubject);
                    if (!string.IsNullOrWhiteSpace(mailItem.Subject))
                    {
                        modifiedSubject = Regex.Replace(mailItem.Subject, @"[^ 0-9a-zA-Z]+", "");
                        if (string.IsNullOrWhiteSpace(modifiedSubject)) modifiedSubject = EMPTY_SUBJECT;
                    }
                    path = pathDir + toFileName(modifiedSubject);
                    saveTempFiles(mailItem, path, isUni);
                }
            }

            string pathMsg = path + "." + MSG;
            string pathEml = path + "." + EML;
            // A save can finish without throwing yet leave no .msg behind. For a Unicode attempt,
            // the first file in the folder whose full path is contained in the intended .msg or
            // .eml path is deleted. The ASCII fallback then runs as in the catch above.
            if (!System.IO.File.Exists(pathMsg))
            {
                if(isUni)
                {
                    string[] inDirectoryMessages = System.IO.Directory.GetFiles(pathDir);
                    foreach (string inDirectoryMessage in inDirectoryMessages)
                    {
                        if (pathMsg.Contains(inDirectoryMessage) || pathEml.Contains(inDirectoryMessage))
                        {
                            System.IO.File.Delete(inDirectoryMessage);
                            break;
                        }
                    }
                    isUni = false;
                    failedUnicodeUpload.Add(modifiedSubject);
                    if (!string.IsNullOrWhiteSpace(mailItem.Subject))
                    {
                        modifiedSubject = Regex.Replace(mailItem.Subject, @"[^ 0-9a-zA-Z]+", "");
                        if (string.IsNullOrWhiteSpace(modifiedSubject)) modifiedSubject = EMPTY_SUBJECT;
                    }
                    path = pathDir + toFileName(modifiedSubject);
                    saveTempFiles(mailItem, path, isUni);

                    pathMsg = path + "." + MSG;
                    pathEml = path + "." + EML;
                }
                if (!System.IO.File.Exists(pathMsg))
                {
                    return null;
                }
                
            }

            // The extension of the uploaded name comes from the EmailFormat setting, not from the
            // saved file. For example, subject "Re Q3" with format "msg" gives "Re Q3.msg".
            string documentSubType = officeService.GetSettings().EmailFormat;

            FileObject file = new FileObject();
            file.EmailInfo = new Galsator.Common.Rest.Model.EmailInfo();
            // Sender, subject, recipients and date are read from the .eml, so the conversion must
            // have produced it. The date also becomes the authored date.
            Galsator.Common.Utility.EmailInfo emailInfo = new Galsator.Common.Utility.EmailInfo(pathEml);
            file.EmailInfo.From = emailInfo.from;
            file.EmailInfo.Subject = emailInfo.subject;
            file.EmailInfo.To = emailInfo.getToAsString();
            file.EmailInfo.Cc = emailInfo.getCcAsString();
            file.EmailInfo.Date = emailInfo.date;
            file.AuthoredDate = emailInfo.date;

            file.Name = modifiedSubject + "." + documentSubType;
            file.ContentType = "message/rfc822";
            return file;
        }

        /// <summary>
        /// Removes every character the platform forbids in file names, so "Plan: Q3?" becomes "Plan
        /// Q3". Filtered subjects are already free of these characters, so this matters mainly for
        /// Unicode subjects.
        /// </summary>
        private static string toFileName(string subject)
        {
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                subject = subject.Replace(c.ToString(), "");
            }
            return subject;
        }

        /// <summary>
        /// Returns true when the string holds any non-ASCII character, since UTF-8 spends more than
        /// one byte on those: "Café" gives 5 bytes for 4 characters. Null counts as empty and gives
        /// false. A subject found in failedUnicodeUpload returns false once and is removed from the
        /// set.
        /// </summary>
        public static bool isUnicodeChecker(string itemString)
        {
            if (failedUnicodeUpload.Contains(itemString))
            {
                failedUnicodeUpload.Remove(itemString);
                return false;
            }

            return System.Text.Encoding.UTF8.GetByteCount(itemString??"") != (itemString??"").Length;
        }

        /// <summary>
        /// Accepts only MailItem objects and throws ArgumentException for anything else.
        /// </summary>
        public object translate(object item, bool setModifiedFlag)
        {
            if (item is MailItem)
            {
                return translate(item as MailItem);
            }
            else
            {
                throw new ArgumentException();
            }

        }

        #region MailItem
        /// <summary>
        /// Opens the .msg in a new Redemption session and saves it in RFC 822 (.eml) form. Errors
        /// are logged and not rethrown, so saveTempFiles returns normally even when no .eml was
        /// written.
        /// </summary>
        private static void convertMsgFileToEmlFile(string msgFileName, string emlFileName)
        {
            Redemption.RDOSession session = null;
            Redemption.RDOMail rdoMailItem = null;
            try
            {
                session = Redemption.RedemptionLoader.new_RDOSession();
                rdoMailItem = session.GetMessageFromMsgFile(msgFileName, false);
                rdoMailItem.SaveAs(emlFileName, Redemption.rdoSaveAsType.olRFC822);
            }
            catch (System.Exception ex)
            {
                Galsator.Common.Helpers.Global.HandleError(ex);
            }
            finally
            {
                // Released also when opening or SaveAs throws.
                if (rdoMailItem != null)
                    if (System.Runtime.InteropServices.Marshal.IsComObject(rdoMailItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoMailItem);
                if (session != null)
                if (System.Runtime.InteropServices.Marshal.IsComObject(session)) System.Runtime.InteropServices.Marshal.ReleaseComObject(session);
            }
        }

        #endregion
    }
}
