/*
 * Wraps Controller.createSubFolder to give folder creation a typed result, casting the int it
 * returns back into CreateSubFolder. It shows readable messages for some path-related exception
 * texts. Any exception that reaches this wrapper yields FAILED_NAME after the dialog.
 */
using System;
using System.Linq;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Galsator.Common.Utility;
using FolderObject = Galsator.Common.Rest.Model.FolderObject;
using Galsator.Common.Helpers;

namespace SolsaRio.Manager
{
    class FolderManager
    {
        const string EMPTY_SUBJECT = "No Subject";
        private Controller controller;
        private IOfficeService officeService;

        public FolderManager(IOfficeService officeService)
        {
            this.officeService = officeService;
            controller = new Controller(officeService);
        }
        #region Folder

        /// <summary>
        /// Controller returns these values as ints, so their order fixes the codes: FAILED_NAME 0,
        /// FAILED_DELETED 1, FAILED_NO_RIGHTS 2, SUCCESS 3, CANCEL 4. Reordering them breaks that
        /// mapping.
        /// </summary>
        public enum CreateSubFolder
        {
            FAILED_NAME = 0,
            FAILED_DELETED,
            FAILED_NO_RIGHTS,
            SUCCESS,
            CANCEL
        }
        
        public CreateSubFolder createSubFolder(string name, FolderObject parentFolder)
        {
            try
            {
                return (CreateSubFolder)controller.createSubFolder(name, parentFolder);                
            }
            catch (Exception ex)
            {
                // The exception text is matched by substring in this order. Anything unrecognised
                // is shown unchanged.
                if (ex.Message.Contains("Illegal characters"))
                {
                    Global.ShowError("The following characters are not allowed in folder names: \\ / : * ? \" < > |", ex);
                }
                else if (ex.Message.Contains("not of a legal form."))
                {
                    Global.ShowError("Folder names cannot contain only space characters.", ex);
                }
                else if (ex.Message.Contains("less than 248 characters."))
                {
                    Global.ShowError("The specified path, file name, or both are too long.  The file name including the directory must be less than 260 characters, and the directory name must be less than 248 characters.", ex);
                }
                else
                {
                    Global.ShowError(ex.Message, ex);
                }
            }
            return CreateSubFolder.FAILED_NAME;
        }
        #endregion
    }
}
