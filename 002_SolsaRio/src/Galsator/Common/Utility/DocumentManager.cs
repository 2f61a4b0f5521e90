using System;
using System.IO;
using System.Web;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using SolsaRio.Manager;
using static Galsator.Common.Utility.FileTransferManager;

namespace Galsator.Common.Utility
{
    /// <summary>
    /// Deletes documents and prepares local files for upload into a folder.
    /// </summary>
    public class DocumentManager
    {
        private IOfficeService officeService;

        public DocumentManager(IOfficeService officeService)
        {
            this.officeService = officeService;
        }

        /// <summary>
        /// DeleteFile reports no failure, so the folder is listed again; a document still there
        /// throws, naming who has it checked out if anyone does.
        /// </summary>
        public void remove(FileObject file)
        {
            officeService.DeleteFile(file);
            FileObject left = officeService.GetFiles(new FolderObject { Id = file.FolderId })?.Find(f => f.Id == file.Id);
            if (left != null)
                throw new Exception(left.CheckedOut == true ? file.Name + " is checked out by " + left.CheckedOutBy : file.Name + " was not deleted by the server.");
        }

        /// <summary>
        /// Fetches the document into the working folder and prepares that copy for upload.
        /// </summary>
        public CreateFileUploadInfo addToFolder(FileObject file, FolderObject target, string filename)
        {
            string path = Global.WorkingPath + "Galsator\\" + (filename ?? file.Name);
            File.WriteAllBytes(path, officeService.GetFile(file.Id, true).Content.Content);
            return addToFolder(path, target, filename);
        }

        /// <summary>
        /// filename names the new document; null takes the file's own name. Returns null when
        /// Controller.InsertFile refuses the file (it has told the user why).
        /// </summary>
        public CreateFileUploadInfo addToFolder(string filePath, FolderObject target, string filename)
        {
            string name = filename ?? Path.GetFileName(filePath);
            string errorMessage = null;
            FileObject file = new FileObject { Name = name, FolderId = target.Id, ContentType = MimeMapping.GetMimeMapping(name) };
            return new Controller(officeService).InsertFile(file, ref name, ref errorMessage, filePath);
        }
    }
}
