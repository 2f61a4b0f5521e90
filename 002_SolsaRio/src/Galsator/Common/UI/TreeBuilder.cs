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
        public const string ENTITIES_PARENT = "EntitiesParent";
        public const string INVOICE_PARENT = "InvoiceParent";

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
            createFilterNodes(matterTypeNode, officeService.GetMatterFilters((MatterType)matterTypeNode.Tag), image);
        }

        public void CreateInvoiceFilterNodes(TreeNode invoiceParent, int image)
        {
            createFilterNodes(invoiceParent, officeService.GetInvoiceFilters(), image);
        }

        public void CreateEntityFilterNodes(TreeNode entitiesParent, int image)
        {
            createFilterNodes(entitiesParent, officeService.GetEntityFilters(), image);
        }

        private void createFilterNodes(TreeNode parent, List<Filter> filters, int image)
        {
            parent.Nodes.Clear();
            foreach (Filter filter in filters)
            {
                addNode(parent.Nodes, parent.Name + "_Filter_" + filter.Id, filter.Name, filter, image, true);
            }
        }

        public void CreateMatterNodes(TreeNode filterNode, int pageSize, int page, int image)
        {
            List<Matter> matters = officeService.GetFilteredMatters((MatterType)filterNode.Parent.Tag, (Filter)filterNode.Tag, page, pageSize);
            filterNode.Nodes.Clear();
            foreach (Matter matter in matters)
            {
                addNode(filterNode.Nodes, "Matter_" + matter.Id, matter.Name, matter, image, true);
            }
            addPagingNodes(filterNode, "matters", matters.Count, pageSize, page, image);
        }

        public void CreateEntityNodes(TreeNode filterNode, int pageSize, int page, int image)
        {
            List<Entity> entities = officeService.GetFilteredEntities((Filter)filterNode.Tag, page, pageSize);
            filterNode.Nodes.Clear();
            foreach (Entity entity in entities)
            {
                addNode(filterNode.Nodes, "Entity_" + entity.Id, entity.Name, entity, image, true);
            }
            addPagingNodes(filterNode, "entities", entities.Count, pageSize, page, image);
        }

        public void CreateInvoiceNodes(TreeNode filterNode, int pageSize, int page, int image)
        {
            List<Invoice> invoices = officeService.GetFilteredInvoices((Filter)filterNode.Tag, page, pageSize);
            filterNode.Nodes.Clear();
            foreach (Invoice invoice in invoices)
            {
                addNode(filterNode.Nodes, "Invoice_" + invoice.Id, invoice.Name, invoice, image, false);
            }
            addPagingNodes(filterNode, "invoices", invoices.Count, pageSize, page, image);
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
            CreateChildFolderNodes(matterNode, officeService.GetFolder(((Matter)matterNode.Tag).FolderId), image);
        }

        public void CreateEntityFolderNodes(TreeNode entityNode, int image)
        {
            CreateChildFolderNodes(entityNode, officeService.GetFolder(((Entity)entityNode.Tag).FolderId), image);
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
            if (folder == null)
            {
                return;
            }
            List<FolderObject> children = officeService.GetChildFolders(folder);
            node.Nodes.Clear();
            foreach (FolderObject child in children)
            {
                addNode(node.Nodes, "Folder_" + child.Id, child.Name, child, image, true);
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
