/*
 * Prepares local files for upload, creates folders and fetches matter filters through the
 * IOfficeService given to the constructor. Service errors become user dialogs through the Global
 * helpers instead of being thrown. InsertFile reads the upload size limit from the service
 * settings, loads the file bytes and opens a read stream, and returns both in a
 * CreateFileUploadInfo, or null after any failure. createSubFolder reports its outcome as an int
 * that FolderManager casts back to its CreateSubFolder enum. MailManager and FolderManager each
 * build their own Controller over the service they were given.
 */
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Galsator.Common.UI;
using Galsator.Common.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Galsator.Common.Helpers;
using FileObject = Galsator.Common.Rest.Model.FileObject;
using FolderObject = Galsator.Common.Rest.Model.FolderObject;
using static Galsator.Common.Utility.FileTransferManager;
using log4net;


namespace SolsaRio.Manager
{
    public class Controller
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Controller));
        private string appPath;
        private IOfficeService officeService;

        public Controller(IOfficeService officeService)
        {
            this.officeService = officeService;
        }

        /// <summary>
        /// Shows the settings dialog modally. ShowDialog blocks until the user closes it, so the
        /// form is disposed only after the user is done with it.
        /// </summary>
        private void LoadAuthenticateWindow()
        {
            var settings = new Galsator.Common.UI.frmSettings(officeService, false);
            settings.ShowDialog();
            settings.Dispose();
        }


        /// <summary>
        /// Reads the whole file into memory in one call, sized from the stream length. The file is
        /// opened read-only, and both reader and stream are closed before the bytes are returned.
        /// </summary>
        private byte[] GetBytes(string path)
        {
            byte[] fileData = null;
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var binaryReader = new BinaryReader(fs))
            {
                fileData = binaryReader.ReadBytes((int)fs.Length);
            }
            return fileData;
        }

        /// <summary>
        /// Returns the first path not yet taken by adding a counter before the extension, e.g.
        /// "C:\t\a.msg" becomes "C:\t\a(1).msg", then "C:\t\a(2).msg".
        /// </summary>
        public string GetFilePath(string path)
        {
            // The unchanged path is tried first, so a free path comes back as given, only rebuilt
            // with a backslash separator. Numbering starts at 1 and rises by one for each taken
            // name.
            int count = 1;

            string directory = Path.GetDirectoryName(path);
            string fileNameOnly = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            string newFullPath = String.Format("{0}\\{1}{2}", directory, fileNameOnly, extension);

           while (File.Exists(newFullPath))
           {
                string tempFileName = "{0}\\{1}({2}){3}";
                newFullPath = string.Format(tempFileName, directory, fileNameOnly, count++, extension);
           }

           return newFullPath;
        }
        /// <summary>
        /// Stores the working path in appPath and creates that folder if it is missing.
        /// Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        private void CreateAppDirectory()
        {
            appPath = Galsator.Common.Helpers.Global.WorkingPath;

            if (!Directory.Exists(appPath))
            {
                Directory.CreateDirectory(appPath);
            }
        }

        /// <summary>
        /// Asks the service for the filters of each matter type in list order. Any failure stops
        /// the loop, including a duplicate matter type that makes Dictionary.Add throw. The error
        /// goes to HandleError and the entries gathered so far are returned, so the dictionary may
        /// be partial or empty.
        /// </summary>
        public Dictionary<MatterType, List<Galsator.Common.Rest.Model.Filter>> GetProjectCollections(List<MatterType> matterTypes, bool refresh)
        {
            Dictionary<MatterType, List<Galsator.Common.Rest.Model.Filter>> projectCollections = new Dictionary<MatterType, List<Galsator.Common.Rest.Model.Filter>>();

            try
            {
                log.Debug("Pre GetProjectCollections");
                foreach (var matterType in matterTypes)
                {
                    projectCollections.Add(matterType, officeService.GetMatterFilters(matterType));
                }
                log.Debug("Post GetProjectCollections: " + projectCollections.Count);
            }
            catch(Exception ex)
            {
                Galsator.Common.Helpers.Global.HandleError(ex);
            }

            return projectCollections;
        }

        /// <summary>
        /// Returns an upload package for a file already on disk, or null after the user is told
        /// why. Without fullPath the file is looked up in the working path's subfolder under
        /// documentName. The result holds a FileStream opened here, so closing it falls to whoever
        /// consumes the result.
        /// </summary>
        public CreateFileUploadInfo InsertFile(FileObject file, ref string documentName, ref string errorMessage, string fullPath = null)
        {
            string attachmentPath = string.Empty;
            Galsator.Common.Rest.Model.Settings settings = null;
            try
            {
                settings = officeService.GetSettings();
                attachmentPath = file.Name;

                // A name with no dot gets the content type as its extension, and the file object
                // is renamed to match. For example, "Report" with content type "pdf" becomes
                // "Report.pdf". A null name is left alone.
                if (attachmentPath != null && !file.Name.Contains("."))
                {
                    attachmentPath = file.Name + "." + file.ContentType;
                    file.Name = attachmentPath;
                }

                if (fullPath == null)
                    fullPath = Galsator.Common.Helpers.Global.WorkingPath + "Galsator\\" + documentName;

                // Files larger than the configured upload size limit are not uploaded
                FileInfo fileInfo = new FileInfo(fullPath);
                // Convert.ToInt32 throws OverflowException for files over int.MaxValue bytes,
                // which ends in the generic error message below.
                file.Size = Convert.ToInt32(fileInfo.Length);

                // Converts bytes to megabytes, so 15,728,640 bytes gives 15 MB. Against a limit of
                // 10 the user is warned and null is returned before anything is read. A size equal
                // to the limit passes, because the test is strictly greater.
                float size = (fileInfo.Length / 1024f) / 1024f;
                float DocumentUploadSizeLimit = (float)settings.DocumentUploadSizeLimit.Value;
                if (size > DocumentUploadSizeLimit)
                {
                    Galsator.Common.Helpers.Global.ShowWarning("Size of " + attachmentPath + " (" + size + " MB) exceeds the file upload limit of " + settings.DocumentUploadSizeLimit + " MB");
                    return null;
                }

                log.Debug("InserFile() - Creating FileUploadInfo for file id: " + file.Id);
                // The whole file is copied into the file object's content, and a separate read
                // stream is opened on the same path for the upload info.
                FileContent fileContent = new FileContent
                {
                    Content = GetBytes(fullPath)
                };

                file.Content = fileContent;
                FileStream fileStream = new FileStream(fullPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                return new CreateFileUploadInfo(file, fileStream);
            }
            catch (Exception ex)
            {
                // Service errors are recognised by substrings of the exception message, tested in
                // this order, so the first match decides the dialog. Only the "not allowed to
                // create" test ignores case.
                if (ex.Message.Contains("not unique"))
                {
                    Galsator.Common.Helpers.Global.ShowError(attachmentPath + " already exists in the selected project. Please re-name this document and try again.", ex);
                }
                else if (ex.Message.Contains("Document larger"))
                {
                    attachmentPath = file.Name;
                    if (!file.Name.Contains("."))
                    {
                        file.Name = attachmentPath;
                    }

                    if (fullPath == null)
                        fullPath = Galsator.Common.Helpers.Global.WorkingPath + "Galsator\\" + attachmentPath;

                    
                    FileInfo fileInfo = new FileInfo(fullPath);
                    // The size shown here uses integer division, so it is rounded down to whole
                    // megabytes.
                    Galsator.Common.Helpers.Global.ShowError("Size of " + attachmentPath + "(" + (fileInfo.Length / 1024) / 1024 + " MB) exceeds the file upload limit of " + settings.DocumentUploadSizeLimit + " MB", ex);
                }
                else if (ex.Message.ToLower().Contains("not allowed to create"))
                {
                    Galsator.Common.Helpers.Global.ShowError("You do not have rights to perform this action.", ex);
                }
                else if(ex.Message.Contains("without a parent"))
                {
                    Galsator.Common.Helpers.Global.ShowError("The target directory has been deleted from the database. Your view will be refreshed.", ex);
                }
                else if (ex.Message.Contains("Could not find file"))
                {
                    Galsator.Common.Helpers.Global.ShowError("Folders are not uploadable through the Outlook Plug-in.", ex);
                }
                else {
                    Galsator.Common.Helpers.Global.ShowError(ex.Message, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Create new sub folder under defined parent folder
        /// </summary>
        /// <param name="name">the name of the new folder</param>
        /// <param name="parentFolder">the parent folder which the new folder will be created in</param>
        /// <returns></returns>
        public int createSubFolder(string name, FolderObject parentFolder)
        {
            // Builds a folder under parentFolder and asks the service to create it. The result is
            // a CreateSubFolder value as an int: SUCCESS, FAILED_NO_RIGHTS, FAILED_DELETED, or
            // FAILED_NAME for every other error.
            string folderId = null;
            try
            {
                FolderObject folder = new FolderObject();
                folder.Name = name;                    
                folder.ParentId = parentFolder.Id;

                log.Debug("Pre createSubFolder");

                folderId = officeService.CreateFolder(folder);

                // The exception thrown here matches none of the substrings below, so its own
                // message is shown and the result is FAILED_NAME.
                if (string.IsNullOrEmpty(folderId))
                {
                    log.Debug("Failed to create sub folder");
                    throw new Exception("Failed to create sub folder");
                }
                log.Debug("Post createSubFolder");

                return (int)FolderManager.CreateSubFolder.SUCCESS;
            }
            catch (Exception ex)
            {
                // A duplicate name is logged and shown, then falls through to FAILED_NAME. Only
                // the rights and deleted-parent cases return their own codes.
                if (ex.Message.Contains("already exists"))
                {
                    Galsator.Common.Helpers.Global.HandleError(ex);
                    Galsator.Common.Helpers.Global.ShowError("A folder with the name \"" + name + "\" already exists in the selected parent folder. Please re-name and try again.", ex);
                }
                else if (ex.Message.Contains("not allowed"))
                {
                    Galsator.Common.Helpers.Global.HandleError(ex);
                    Galsator.Common.Helpers.Global.ShowError("You do not have rights to create a folder here.", ex);
                    return (int)FolderManager.CreateSubFolder.FAILED_NO_RIGHTS;
                }
                else if(ex.Message.Contains("empty parent")){
                    Galsator.Common.Helpers.Global.HandleError(ex);
                    Galsator.Common.Helpers.Global.ShowError("The parent folder no longer exists in the Database.  Refreshing your plug-in...", ex);
                    return (int)FolderManager.CreateSubFolder.FAILED_DELETED;
                }
                else { 
                    Galsator.Common.Helpers.Global.ShowError(ex.Message, ex);
                }

            }
            return (int)FolderManager.CreateSubFolder.FAILED_NAME;
        }
    }
}
