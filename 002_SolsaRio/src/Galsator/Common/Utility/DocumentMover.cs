using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;

namespace Galsator.Common.Utility
{
    /// <summary>
    /// Copies or moves documents into a folder on the server, then reloads the node's documents.
    /// </summary>
    public class DocumentMover
    {
        /// <summary>
        /// move is the cut flag: true moves, false copies. isDragDrop (a drop on a tree node)
        /// also selects that node so the tree and the list agree. Copies the server refuses are
        /// listed in one warning.
        /// </summary>
        public void moveDocuments(IOfficeService officeService, List<FileObject> documents, FolderObject target, bool move, Action<TreeNode> loadDocuments, TreeNode node, bool isDragDrop = false)
        {
            string failed = "";
            foreach (FileObject document in documents)
            {
                if (move)
                    officeService.MoveFile(document, target);
                else if (string.IsNullOrEmpty(officeService.CopyFile(document, target)))
                    failed += "- " + document.Name + "\n";
            }
            if (failed != "") Global.ShowWarning("The following documents could not be copied:\n\n" + failed);
            if (isDragDrop) node.TreeView.SelectedNode = node;
            loadDocuments(node);
        }
    }
}
