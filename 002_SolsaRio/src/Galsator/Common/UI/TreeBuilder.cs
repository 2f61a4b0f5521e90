using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;

namespace Galsator.Common.UI
{
    /// <summary>
    /// Builds the nodes of the matter, entity and invoice trees from the service. Node names are
    /// stable (kind plus id) and expandable nodes get one blank placeholder child, which the
    /// panes replace with the real children when the node is opened.
    /// </summary>
    public class TreeBuilder
    {
        private const string ENTITIES_PARENT = "EntitiesParent";
        private const string INVOICE_PARENT = "InvoiceParent";

        private IOfficeService officeService;

        public TreeBuilder(IOfficeService officeService)
        {
            this.officeService = officeService;
        }

        private static TreeNode addNode(TreeNodeCollection nodes, string name, string text, object tag, int image, bool expandable)
        {
            TreeNode node = new TreeNode(text, image, image);
            node.Name = name;
            node.Tag = tag;
            if (expandable)
            {
                node.Nodes.Add(new TreeNode(""));
            }
            nodes.Add(node);
            return node;
        }

        public void CreateMatterTypeFolders(TreeView tree, int image)
        {
            foreach (MatterType type in officeService.GetMatterTypes())
            {
                addNode(tree.Nodes, "MatterType_" + type.Id, type.Name, type, image, true);
            }
        }

        public void CreateEntityTypeFolders(TreeView tree, int image)
        {
            addNode(tree.Nodes, ENTITIES_PARENT, "Entities", null, image, true);
        }

        public void CreateInvoiceTypeFolders(TreeView tree, int image)
        {
            addNode(tree.Nodes, INVOICE_PARENT, "Invoices", null, image, true);
        }

        public TreeNode CreateUnassignedFolders(TreeView tree)
        {
            return addNode(tree.Nodes, "Unassigned", "Unassigned", null, 0, false);
        }

        public void CreateMatterFilterNodes(TreeNode matterTypeNode, int image)
        {
            fill(matterTypeNode, officeService.GetMatterFilters((MatterType)matterTypeNode.Tag), f => matterTypeNode.Name + "_Filter_" + f.Id, f => f.Name, true, image);
        }

        public void CreateInvoiceFilterNodes(TreeNode invoiceParent, int image)
        {
            fill(invoiceParent, officeService.GetInvoiceFilters(), f => invoiceParent.Name + "_Filter_" + f.Id, f => f.Name, true, image);
        }

        public void CreateEntityFilterNodes(TreeNode entitiesParent, int image)
        {
            fill(entitiesParent, officeService.GetEntityFilters(), f => entitiesParent.Name + "_Filter_" + f.Id, f => f.Name, true, image);
        }

        public void CreateMatterNodes(TreeNode filterNode, int pageSize, int page, int image)
        {
            List<Matter> matters = officeService.GetFilteredMatters((MatterType)filterNode.Parent.Tag, (Filter)filterNode.Tag, page, pageSize);
            fill(filterNode, matters, m => "Matter_" + m.Id, m => m.Name, true, image);
            addPagingNodes(filterNode, "matters", matters.Count, pageSize, page, image);
        }

        public void CreateEntityNodes(TreeNode filterNode, int pageSize, int page, int image)
        {
            List<Entity> entities = officeService.GetFilteredEntities((Filter)filterNode.Tag, page, pageSize);
            fill(filterNode, entities, en => "Entity_" + en.Id, en => en.Name, true, image);
            addPagingNodes(filterNode, "entities", entities.Count, pageSize, page, image);
        }

        public void CreateInvoiceNodes(TreeNode filterNode, int pageSize, int page, int image)
        {
            List<Invoice> invoices = officeService.GetFilteredInvoices((Filter)filterNode.Tag, page, pageSize);
            fill(filterNode, invoices, i => "Invoice_" + i.Id, i => i.Name, false, image);
            addPagingNodes(filterNode, "invoices", invoices.Count, pageSize, page, image);
        }

        /// <summary>
        /// Replaces the node's children (a placeholder included) with one node per item.
        /// </summary>
        private static void fill<T>(TreeNode parent, List<T> items, Func<T, string> name, Func<T, string> text, bool expandable, int image)
        {
            parent.Nodes.Clear();
            foreach (T item in items)
            {
                addNode(parent.Nodes, name(item), text(item), item, image, expandable);
            }
        }

        /// <summary>
        /// A full page may have a next one; any page after the first has a previous one. The Tag
        /// names the list kind, which the double-click handler reads to fetch the other page.
        /// </summary>
        private static void addPagingNodes(TreeNode filterNode, string kind, int count, int pageSize, int page, int image)
        {
            if (pageSize > 0 && count >= pageSize)
            {
                addNode(filterNode.Nodes, filterNode.Name + "_next", "next", kind, image, false);
            }
            if (page > 1)
            {
                addNode(filterNode.Nodes, filterNode.Name + "_previous", "previous", kind, image, false);
            }
        }

        public void CreateMatterFolderNodes(TreeNode matterNode, int image)
        {
            CreateChildFolderNodes(matterNode, null, image);
        }

        public void CreateEntityFolderNodes(TreeNode entityNode, int image)
        {
            CreateChildFolderNodes(entityNode, null, image);
        }

        /// <summary>
        /// A null folder is taken from the node's matter or entity (a drop on such a node passes
        /// none).
        /// </summary>
        public void CreateChildFolderNodes(TreeNode node, FolderObject folder, int image)
        {
            if (folder == null && node.Tag is Matter)
            {
                folder = officeService.GetFolder(((Matter)node.Tag).FolderId);
            }
            else if (folder == null && node.Tag is Entity)
            {
                folder = officeService.GetFolder(((Entity)node.Tag).FolderId);
            }
            if (folder != null)
            {
                fill(node, officeService.GetChildFolders(folder), f => "Folder_" + f.Id, f => f.Name, true, image);
            }
        }

        /// <summary>
        /// The matter or entity node a node belongs to (the node itself included), or null.
        /// </summary>
        public TreeNode findParent(TreeNode node)
        {
            while (node != null && !(node.Tag is Matter) && !(node.Tag is Entity))
            {
                node = node.Parent;
            }
            return node;
        }

        public Matter findMatter(TreeNode node)
        {
            return findParent(node)?.Tag as Matter;
        }

        public Entity findEntity(TreeNode node)
        {
            return findParent(node)?.Tag as Entity;
        }

        /// <summary>
        /// Only matters, entities and folders take documents; empty space (null), roots, types,
        /// filters, invoices and paging nodes do not.
        /// </summary>
        public bool isNodeReadOnly(TreeNode node)
        {
            return node == null || !(node.Tag is Matter || node.Tag is Entity || node.Tag is FolderObject);
        }

        /// <summary>
        /// A matter or entity listed under a filter can be taken out of that filter.
        /// </summary>
        public bool nodeCanPurge(TreeNode node)
        {
            return node != null && (node.Tag is Matter || node.Tag is Entity) && node.Parent?.Tag is Filter;
        }
    }
}
