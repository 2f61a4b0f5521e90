using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.UI;
using Newtonsoft.Json.Linq;
using OfficeStandIns;
using SolsaRio;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Tests
{
    /// <summary>
    /// The documents pane's document jobs (D13-D28), each in a folder of its own that the test makes under a
    /// matter's root folder, so the seed's documents stay as they are.
    /// </summary>
    [Collection("Addin")]
    public class AddinDocumentTests
    {
        /// <summary>
        /// The fixture is shared by the "Addin" collection, so xUnit runs these tests one at a time
        /// against the same host, pane and server.
        /// </summary>
        private readonly AddinFixture fixture;
        /// <summary>
        /// The projects pane the fixture hands out; every helper below works on its
        /// documentListView, its tree and its context menus.
        /// </summary>
        private readonly frmProjects pane;

        public AddinDocumentTests(AddinFixture fixture)
        {
            this.fixture = fixture;
            pane = fixture.Projects();
        }

        /// <summary>A new folder under "Acme Supply Agreement" holding text files; returns its id and name.</summary>
        private string[] NewFolder(params string[] files)
        {
            // Eight hex digits from a new GUID, giving a name such as "Docs 3f9a0c12". This keeps
            // the folders of different tests and runs apart under the same parent.
            string name = "Docs " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string id = (string)fixture.Server("POST", "folders", new JObject { ["name"] = name, ["parentId"] = "FD-M4" })["id"];
            foreach (string file in files)
                AddFile(id, file, "text/plain", "text of " + file);
            return new[] { id, name };
        }

        private string AddFile(string folderId, string name, string type, string text)
        {
            // The server takes the content base64-encoded inside the JSON body. The text is turned
            // into UTF-8 bytes first.
            return (string)fixture.Server("POST", "files", new JObject { ["name"] = name, ["folderId"] = folderId, ["contentType"] = type, ["content"] = Base64(text) })["id"];
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private TreeNode Open(string[] folder)
        {
            // Expands the tree down to the new folder by node text. So it finds only folders that
            // NewFolder created under that matter.
            return fixture.Expand("Contracts", "My Contracts", "Acme Supply Agreement", folder[1]);
        }

        private JArray Files(string[] folder)
        {
            // Asks the server directly, not the pane, so the checks see what was really stored.
            return (JArray)fixture.Server("GET", "files?folderId=" + folder[0]);
        }

        private string[] Names(string[] folder)
        {
            // Sorted, so comparisons ignore list order; duplicates stay, so two documents named
            // a.txt appear twice.
            return Files(folder).Select(f => (string)f["name"]).OrderBy(n => n).ToArray();
        }

        private string[] Rows()
        {
            // Sorted like Names, so the pane's rows can be compared with the server's files in one
            // assertion.
            return fixture.Ui(() => pane.documentListView.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n).ToArray());
        }

        private ListViewItem Row(string name)
        {
            // First throws when no row has that text, which fails the test at the step that
            // expected the row.
            return fixture.Ui(() => pane.documentListView.Items.Cast<ListViewItem>().First(i => i.Text == name));
        }

        private void Select(params string[] names)
        {
            fixture.Ui(() =>
            {
                foreach (ListViewItem item in pane.documentListView.Items)
                    item.Selected = names.Contains(item.Text);
            });
        }

        /// <summary>Raises a control's event the way the control itself does, through its protected On... method.</summary>
        private void Key(Keys keys)
        {
            fixture.Ui(() => AddinFixture.Raise(pane.documentListView, "OnKeyDown", new KeyEventArgs(keys)));
        }

        /// <summary>Opens a context menu with the pointer on the control, as a right-click there does.</summary>
        private ToolStripItemCollection Show(ContextMenuStrip menu, Control control, Point at)
        {
            return fixture.Ui(() =>
            {
                // The pointer goes there first, so handlers that look at Cursor.Position when the
                // menu opens see the spot clicked, such as the tree node under it.
                Cursor.Position = control.PointToScreen(at);
                menu.Show(Cursor.Position);
                return menu.Items;
            });
        }

        /// <summary>Opens the document list's menu over the list and clicks one of its items (which may open a modal form).</summary>
        private void Menu(string text)
        {
            Menu(pane.cmsDocumentListview, pane.documentListView, new Point(20, 30), text);
        }

        private void Menu(ContextMenuStrip menu, Control control, Point at, string text)
        {
            // The menu is shown on the UI thread and its items are looked up by their visible
            // text; First throws if no item has it.
            ToolStripItem item = Show(menu, control, at).Cast<ToolStripItem>().First(i => i.Text == text);
            fixture.Begin(() =>
            {
                // The menu is closed first, as a real click on an item closes it. The click then
                // runs through Begin, so a modal form it opens does not hold up the test.
                menu.Close(ToolStripDropDownCloseReason.ItemClicked);
                item.PerformClick();
            });
        }

        /// <summary>
        /// A real press, move or release of a button on a row. Mono's list takes the mouse in the child that holds
        /// its rows, which raises the list's own mouse events at the pointer.
        /// </summary>
        private void Mouse(string method, string name, MouseButtons button, int dx = 0)
        {
            // item_control is a private field of Mono's ListView. It holds the child control that
            // receives the mouse.
            Control rows = (Control)typeof(ListView).GetField("item_control", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pane.documentListView);
            Rectangle bounds = Row(name).Bounds;
            // The point is 30 pixels (plus dx) right of the row's left edge and at half its
            // height. It is converted from list coordinates to those of the rows child.
            Point at = rows.PointToClient(pane.documentListView.PointToScreen(new Point(bounds.X + 30 + dx, bounds.Y + bounds.Height / 2)));
            // A move reports 0 clicks, and a press or release reports 1.
            AddinFixture.Raise(rows, method, new MouseEventArgs(button, method == "OnMouseMove" ? 0 : 1, at.X, at.Y, 0));
        }

        /// <summary>A click of a real mouse button on a row, with the pointer on it; its release is queued before the press is handled.</summary>
        private void Click(string name, MouseButtons button = MouseButtons.Left)
        {
            fixture.Ui(() =>
            {
                // Center gives the row's X + 10, and adding 20 puts the pointer at X + 30 and half
                // height, the same spot where Mouse raises its events when dx is 0.
                Cursor.Position = Center(pane.documentListView, Row(name).Bounds) + new Size(20, 0);
                // BeginInvoke delivers the release only after OnMouseDown has returned. If the
                // press starts a message loop, the release is instead delivered from inside that
                // loop.
                pane.BeginInvoke(new Action(() => Mouse("OnMouseUp", name, button)));
                Mouse("OnMouseDown", name, button);
            });
        }

        private Point Center(Control control, Rectangle bounds)
        {
            // The point is 10 pixels in from the left edge and at half the height, turned into
            // screen coordinates for Cursor.Position and drop targets.
            return fixture.Ui(() => control.PointToScreen(new Point(bounds.X + 10, bounds.Y + bounds.Height / 2)));
        }

        /// <summary>
        /// A drag as Windows Forms runs it: the pointer is moved onto the target while the source's drag loop runs,
        /// and the button is released (QueryContinueDrag answers Drop) once the target has had DragEnter and DragOver.
        /// </summary>
        private void Drag(Control source, Action start, Point target)
        {
            int asked = 0;
            // The first QueryContinueDrag keeps the default Continue. The second answers Drop, so
            // exactly one round of pointer checking reaches the target before the release.
            QueryContinueDragEventHandler release = (s, e) => { if (++asked == 2) e.Action = DragAction.Drop; };
            fixture.Ui(() =>
            {
                source.QueryContinueDrag += release;
                // The pointer starts one pixel left of the target, so the later move onto the
                // target is a real change of position that the drag loop notices.
                Cursor.Position = new Point(target.X - 1, target.Y);
            });
            fixture.Begin(() =>
            {
                start();
                // The handler is removed once DoDragDrop returns, so a later drag from the same
                // source is not ended early by the old counter.
                source.QueryContinueDrag -= release;
            });
            // Queued behind the start of the drag, so the pointer reaches the target while the
            // drag loop is already running.
            fixture.Begin(() => Cursor.Position = target);
        }

        /// <summary>Files or Outlook items dragged in from another program onto a point of the pane.</summary>
        private void DropIn(DataObject data, DragDropEffects allowed, Point target)
        {
            // The explorer window acts as the outside program. Its DoDragDrop offers the data with
            // only the given effects allowed.
            Drag(fixture.Host.Explorer, () => fixture.Host.Explorer.DoDragDrop(data, allowed), target);
        }

        /// <summary>An Outlook virtual-file drag of one file: its FileGroupDescriptor and its FileContents stream.</summary>
        private static DataObject VirtualFile(string name, string text)
        {
            // One FILEGROUPDESCRIPTORA holding one descriptor: a 4-byte count, then 72 bytes of
            // descriptor fields before the 260-byte file name.
            byte[] descriptor = new byte[4 + 72 + 260];
            // The item count, 1, goes in the low byte of the little-endian count.
            descriptor[0] = 1;
            // The ASCII name starts 76 bytes in, where the descriptor's name field begins. The
            // rest of the name field stays zero, which ends the string.
            Encoding.ASCII.GetBytes(name).CopyTo(descriptor, 4 + 72);
            DataObject data = new DataObject();
            data.SetData("FileGroupDescriptor", new MemoryStream(descriptor));
            data.SetData("FileContents", new MemoryStream(Encoding.UTF8.GetBytes(text)));
            return data;
        }

        private Form OpenForm(string text, string type = null)
        {
            Form form = null;
            // Polls for a visible form whose title starts with text and, when a type is given,
            // whose class has that name. The last argument names what was awaited when the wait
            // fails.
            fixture.WaitUntil(() => (form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text.StartsWith(text) && (type == null || f.GetType().Name == type))) != null, type ?? text);
            return form;
        }

        [Fact]
        public void CopyPasteIntoAnotherFolderThenCutAndPasteBack()
        {
            string[] source = NewFolder("a.txt", "b.txt"), target = NewFolder();
            Open(source);
            Select("a.txt", "b.txt");
            Key(Keys.Control | Keys.C);
            // Copying must not put the pane into cut mode, or a later paste would remove the
            // originals.
            Assert.False(pane.cutAction);
            TreeNode node = Open(target);
            // The tree's own menu is opened at the target node's top-left corner, so the paste
            // goes to the node under the pointer.
            Menu(pane.cmsTeamConnect, pane.tvProject, fixture.Ui(() => node.Bounds.Location), "Paste");
            Assert.Equal(new[] { "a.txt", "b.txt" }, Rows());
            Assert.Equal(new[] { "a.txt", "b.txt" }, Names(target));
            // After a copy and paste, the source still holds both files.
            Assert.Equal(new[] { "a.txt", "b.txt" }, Names(source));

            Select("a.txt");
            Menu("Cut");
            // The Cut click runs through Begin, so the test waits until the pane has noted the cut
            // before opening the source.
            fixture.WaitUntil(() => pane.cutAction, "the cut");
            Open(source);
            Key(Keys.Control | Keys.V);
            Assert.Equal(new[] { "b.txt" }, Names(target));
            // Pasting the cut a.txt into a folder that already holds an a.txt adds a second one
            // rather than replacing it, and removes a.txt from the target.
            Assert.Equal(new[] { "a.txt", "a.txt", "b.txt" }, Names(source));
            Assert.Equal(new[] { "a.txt", "a.txt", "b.txt" }, Rows());

            Select("b.txt");
            Key(Keys.Control | Keys.C);
            // The clipboard survives navigation, so a copied document can be pasted into an
            // entity's documents too.
            fixture.Expand("Entities", "My Contacts", "Ellen Harper");
            Key(Keys.Control | Keys.V);
            Assert.Contains("b.txt", Rows());
        }

        [Fact]
        public void DeleteAsksFirstAndReportsDocumentsCheckedOutByOthers()
        {
            string[] folder = NewFolder("a.txt", "b.txt");
            Open(folder);
            Select("a.txt", "b.txt");
            Menu("Delete");
            // The confirmation counts the selected documents; answering Yes deletes them on the
            // server.
            Assert.Equal("Are you sure you wish to delete the 2 selected items?", fixture.Answer("Yes"));
            fixture.WaitUntil(() => pane.documentListView.Items.Count == 0, "the emptied list");
            Assert.Empty(Files(folder));

            // Through Begin, because the handler shows a message box. The list is empty now, so
            // nothing is selected.
            fixture.Begin(() => AddinFixture.Raise(pane.documentListView, "OnKeyDown", new KeyEventArgs(Keys.Delete)));
            Assert.Equal("Please select items for deletion.", fixture.Answer());

            // This seed document is checked out by another user, so the delete is refused with two
            // messages and the row stays.
            fixture.Expand("Litigation", "My Litigation", "Harper Estate Dispute");
            Select("Notes M2.txt");
            fixture.Begin(() => AddinFixture.Raise(pane.documentListView, "OnKeyDown", new KeyEventArgs(Keys.Delete)));
            Assert.Equal("Are you sure you wish to delete the selected item?", fixture.Answer("Yes"));
            Assert.Contains("operation not allowed", fixture.Answer());
            Assert.Contains("- Notes M2.txt - Notes M2.txt is checked out by another user.", fixture.Answer());
            Assert.Contains("Notes M2.txt", Rows());
        }

        [Fact]
        public void SaveWritesTheDocumentsToTheChosenFolderWhileThePaneIsGreyedOut()
        {
            string[] folder = NewFolder("a.txt", "b.txt");
            // A directory per folder id, so each run saves into a fresh, empty place.
            string chosen = Directory.CreateDirectory(Path.Combine(fixture.ConfigHome, "saved " + folder[0])).FullName;
            Open(folder);
            Action save = () =>
            {
                Select("a.txt", "b.txt");
                Menu("Save");
                Form browse = OpenForm("Browse For Folder");
                // The dialog is reached through the private owner field of the form that shows it,
                // and its path is set before OK is clicked.
                fixture.Ui(() => ((FolderBrowserDialog)browse.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(browse)).SelectedPath = chosen);
                fixture.Click(browse, "OK");
            };
            save();
            OpenForm("", "MessageBoxForm");
            // While the result message box is up, the tree and the list are both disabled, and the
            // pane's first ToolStrip shows the transfer text.
            Assert.False(fixture.Ui(() => pane.tvProject.Enabled || pane.documentListView.Enabled));
            Assert.Contains("File Transfer In Progress...", fixture.Ui(() => AddinFixture.Controls(pane).OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().Select(i => i.Text)));
            Assert.Equal("Documents downloaded successfully", fixture.Answer());
            fixture.WaitUntil(() => pane.tvProject.Enabled && pane.documentListView.Enabled, "the pane enabled again");
            Assert.Equal("text of a.txt", File.ReadAllText(Path.Combine(chosen, "a.txt")));
            Assert.Equal("text of b.txt", File.ReadAllText(Path.Combine(chosen, "b.txt")));

            File.Delete(Path.Combine(chosen, "b.txt"));
            // A directory named b.txt makes writing that file fail, so the second save reports
            // partial failure and shows the results form.
            Directory.CreateDirectory(Path.Combine(chosen, "b.txt"));
            save();
            Assert.Equal("Some documents may not have been downloaded correctly, try again later or check with your system administrator.", fixture.Answer());
            fixture.Click(OpenForm("File Transfer Results"), "Close");
        }

        [Fact]
        public void AttachToNewEmailOpensAMailWithTheDocuments()
        {
            Open(NewFolder("a.txt", "b.txt"));
            Select("a.txt", "b.txt");
            Menu("Attach to new email");
            InspectorWindow window = null;
            // The mail opens asynchronously in an inspector window, so the test waits for one
            // whose item is a MailItem.
            fixture.WaitUntil(() => (window = System.Windows.Forms.Application.OpenForms.OfType<InspectorWindow>().FirstOrDefault(w => w.Item is Outlook.MailItem)) != null, "the new mail");
            string saved = Path.Combine(fixture.ConfigHome, "attached.eml");
            fixture.Ui(() => ((Outlook.MailItem)window.Item).SaveAs(saved));
            fixture.Ui(() => window.Close());
            string mail = File.ReadAllText(saved);
            Assert.Contains("filename=\"a.txt\"", mail);
            Assert.Contains(Base64("text of b.txt"), mail);
            // Copies made to attach the documents must be gone once the mail is closed.
            Assert.Empty(Directory.GetFiles(Global.WorkingPath + @"Session Documents\"));
        }

        [Fact]
        public void EditMetadataShowsTheDocumentAndSavesNameAndAuthor()
        {
            string[] folder = NewFolder("a.txt");
            Open(folder);
            Select("a.txt");
            Menu("Edit Document Metadata");
            frmDocumentEdit edit = (frmDocumentEdit)OpenForm("Edit Document Metadata");
            // The form shows the document's name, its matter, its content type and the author
            // stored for it.
            Assert.Equal(new[] { "a.txt", "Acme Supply Agreement", "text/plain", "John Smith" }, fixture.Ui(() => new[] { edit.nameField.Text, edit.projectField.Text, edit.typeField.Text, edit.authorNameTextBox.Text }));
            fixture.Ui(() =>
            {
                edit.nameField.Text = "renamed.txt";
                edit.authorNameTextBox.Text = "Jane Roe";
            });
            // Saving writes both fields to the server and renames the row in the pane.
            fixture.Click(edit, "Save");
            JToken file = Files(folder).Single();
            Assert.Equal("renamed.txt", (string)file["name"]);
            Assert.Equal("Jane Roe", (string)file["authorName"]);
            Assert.Equal(new[] { "renamed.txt" }, Rows());
        }

        [Fact]
        public void VersionHistoryListsThePreviousVersions()
        {
            string[] folder = NewFolder("a.txt");
            string id = (string)Files(folder).Single()["id"];
            // A check-out followed by a check-in with new content leaves the file at version 2
            // with one earlier version.
            fixture.Server("POST", "files/" + id + "/checkOut");
            fixture.Server("POST", "files/" + id + "/checkIn", new JObject { ["content"] = Base64("second text"), ["versionName"] = "second" });
            Open(folder);
            Select("a.txt");
            Menu("View Document Version History");
            frmVersions versions = (frmVersions)OpenForm(SolsaRio.Properties.Resources.ShowPreviousVersionKey);
            // The history lists only that earlier version, under the file's name.
            Assert.Equal(new[] { "a.txt" }, fixture.Ui(() => AddinFixture.Controls(versions).OfType<DocumentList>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
            fixture.Ui(() => versions.Close());
        }

        [Fact]
        public void OpenWritesTheDocumentWhereItIsOpened()
        {
            Open(NewFolder("opened.txt"));
            Select("opened.txt");
            // Opening downloads into TempDownload under the working path; the file is removed
            // afterwards so later runs start clean.
            string path = Global.WorkingPath + @"TempDownload\opened.txt";
            Menu("Open");
            fixture.WaitUntil(() => File.Exists(path), "the opened file");
            Assert.Equal("text of opened.txt", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void RenameInPlaceRenamesTheDocument()
        {
            string[] folder = NewFolder("a.txt"), other = NewFolder("b.txt");
            Open(folder);
            // Two separate clicks on an already selected row, each press and release on its own.
            Click("a.txt");
            Click("a.txt");
            // Leaving for another folder before the rename starts must cancel it.
            Open(other);
            // Waiting twice the double-click time gives any delayed rename time to appear, so its
            // absence means it was cancelled.
            System.Threading.Thread.Sleep(2 * SystemInformation.DoubleClickTime);
            Assert.Empty(fixture.Ui(() => System.Windows.Forms.Application.OpenForms.OfType<frmLabelEdit>().ToArray()));
            Assert.Equal(new[] { "b.txt" }, Rows());
            Open(folder);
            // The same two clicks, this time staying in the folder, open the rename box.
            Click("a.txt");
            Click("a.txt");
            frmLabelEdit edit = null;
            fixture.WaitUntil(() => (edit = System.Windows.Forms.Application.OpenForms.OfType<frmLabelEdit>().SingleOrDefault()) != null, "the rename box");
            fixture.Ui(() =>
            {
                TextBox box = AddinFixture.Controls(edit).OfType<TextBox>().Single();
                Assert.Equal("a.txt", box.Text);
                box.Text = "renamed.txt";
                // Enter commits the new name, which renames the file on the server and the row,
                // and hides the box.
                AddinFixture.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            });
            Assert.Equal(new[] { "renamed.txt" }, Names(folder));
            Assert.Equal(new[] { "renamed.txt" }, Rows());
            Assert.False(edit.Visible);
        }

        [Fact]
        public void ActivatingARowPreviewsItInTheHiddenViewFolder()
        {
            string[] folder = NewFolder("a.txt");
            // A message file is added next to the text file, to check that it previews as a mail
            // rather than as a plain item.
            AddFile(folder[0], "Preview me.eml", "message/rfc822", "From: client@example.com\r\nTo: jsmith@example.com\r\nSubject: Preview me\r\n\r\nHello");
            Open(folder);
            Outlook.Explorer explorer = Store.Current.Application.ActiveExplorer();
            Outlook.MAPIFolder before = explorer.CurrentFolder;
            Outlook.MAPIFolder view = AddinFixture.Folder(Outlook.OlDefaultFolders.olFolderInbox, UserSettings.getInstance().GetSystemName() + " View");
            try
            {
                foreach (string name in new[] { "a.txt", "Preview me.eml" })
                {
                    Click(name);
                    Click(name);
                    // Raised directly, as activating a row with a double-click or Enter would.
                    fixture.Ui(() => AddinFixture.Raise(pane.documentListView, "OnItemActivate", EventArgs.Empty));
                    // The preview switches the explorer to the view folder under the Inbox, named
                    // after the system name.
                    Assert.Equal(view.EntryID, explorer.CurrentFolder.EntryID);
                    // The view folder then holds exactly that one document, named like it without
                    // the extension, so each preview replaces the one before.
                    Assert.Equal(new[] { Path.GetFileNameWithoutExtension(name) }, view.Items.Cast<OutlookItem>().Select(i => Path.GetFileNameWithoutExtension(i.Subject)));
                }
                // Outlook collections are 1-based; the .eml document lands as a mail item.
                Assert.IsAssignableFrom<Outlook.MailItem>(view.Items[1]);
                // Previewing must not download through TempDownload.
                Assert.False(Directory.Exists(Global.WorkingPath + @"TempDownload\"));
                System.Threading.Thread.Sleep(2 * SystemInformation.DoubleClickTime);
                // The clicks before activation must not have started a rename.
                Assert.Empty(fixture.Ui(() => System.Windows.Forms.Application.OpenForms.OfType<frmLabelEdit>().ToArray()));
            }
            finally
            {
                // The explorer's folder is restored even on failure, so later tests see the folder
                // they expect.
                fixture.Ui(() => explorer.CurrentFolder = before);
            }
        }

        [Fact]
        public void DraggingRowsOntoAFolderCopiesThemThereAndLeavesTheFilesForTheDrop()
        {
            // The long name pads the full session path to exactly 250 characters. For example, if
            // session is 60 characters, it is 186 'n' plus ".txt", which is 190 characters, and 60
            // + 190 = 250.
            string session = Global.WorkingPath + @"Session Documents\", longName = new string('n', 250 - session.Length - 4) + ".txt";
            string[] source = NewFolder("a.txt", "b.txt", longName), target = NewFolder();
            TreeNode node = Open(source);
            // The target is a sibling of the source under the same matter, so both nodes are
            // already visible.
            TreeNode targetNode = fixture.Ui(() => node.Parent.Nodes.Cast<TreeNode>().First(n => n.Text == target[1]));
            Select("a.txt", "b.txt", longName);
            IDataObject dragged = null;
            // Keeps the data object the tree receives, so the files offered with the drag can be
            // checked afterwards.
            DragEventHandler enter = (s, e) => dragged = e.Data;
            fixture.Ui(() => pane.tvProject.DragEnter += enter);
            DocumentList list = pane.documentListView;
            Drag(list, () =>
            {
                // A press on b.txt followed by a 20-pixel move with the button held starts the
                // list's drag, carrying all three selected rows.
                Mouse("OnMouseDown", "b.txt", MouseButtons.Left);
                Mouse("OnMouseMove", "b.txt", MouseButtons.Left, 20);
            }, Center(pane.tvProject, fixture.Ui(() => targetNode.Bounds)));
            // The copies reach the server asynchronously after the drop, so the test waits for
            // three files in the target.
            fixture.WaitUntil(() => Files(target).Count == 3, "the copies");
            fixture.Ui(() => pane.tvProject.DragEnter -= enter);
            string[] dropped = ((System.Collections.IEnumerable)dragged.GetData(DataFormats.FileDrop)).Cast<string>().OrderBy(p => p).ToArray();
            // The two short names are written straight into Session Documents, in sorted order.
            Assert.Equal(new[] { session + "a.txt", session + "b.txt" }, dropped.Take(2));
            Assert.Equal("text of b.txt", File.ReadAllText(session + "b.txt"));
            // The long-named file's path is not checked, only its content.
            Assert.Equal("text of " + longName, File.ReadAllText(dropped[2]));
            // Dragging copies; the source keeps all three documents.
            Assert.Equal(new[] { "a.txt", "b.txt", longName }, Names(source));
            // After the drop, the tree selects the target and the list shows its three documents.
            fixture.WaitUntil(() => pane.tvProject.SelectedNode == targetNode && pane.documentListView.Items.Count == 3, "the target's documents");
        }

        [Fact]
        public void DroppingFilesAndAttachmentsOnAFolderUploadsThem()
        {
            string[] folder = NewFolder();
            TreeNode node = Open(folder);
            Point at = Center(pane.tvProject, fixture.Ui(() => node.Bounds));
            string notes = Path.Combine(fixture.ConfigHome, "notes.txt"), noDot = Path.Combine(fixture.ConfigHome, "README"), big = Path.Combine(fixture.ConfigHome, "big.bin");
            File.WriteAllText(notes, "dropped notes");
            File.WriteAllText(noDot, "no extension");
            using (FileStream stream = File.Create(big))
                stream.SetLength(26 * 1024 * 1024);
            // Another program holds the notes open for reading only.
            using (File.OpenRead(notes))
            {
                DropIn(new DataObject(DataFormats.FileDrop, new[] { notes, noDot, big }), DragDropEffects.Copy, at);
                // The file without an extension is refused, and the big file is refused with its
                // size. Only notes.txt gets uploaded.
                Assert.Equal("Action not allowed.", fixture.Answer());
                Assert.Equal("Size of big.bin (26 MB) exceeds the file upload limit of 25 MB", fixture.Answer());
                fixture.WaitUntil(() => Rows().SequenceEqual(new[] { "notes.txt" }), "the uploaded file in the list");
            }
            // A dragged attachment has no path; its bytes come from the FileContents stream.
            DropIn(VirtualFile("scan.pdf", "attached scan"), DragDropEffects.Copy, at);
            fixture.WaitUntil(() => Rows().Length == 2, "the uploaded attachment in the list");
            Assert.Equal(new[] { "notes.txt", "scan.pdf" }, Names(folder));
            string id = (string)Files(folder).First(f => (string)f["name"] == "scan.pdf")["id"];
            // The server holds exactly the text given in the stream.
            Assert.Equal(Base64("attached scan"), (string)fixture.Server("GET", "files/" + id + "?includeContent=true")["content"]);
        }

        [Fact]
        public void DroppingAnOutlookMailOnAFolderUploadsItAsEmail()
        {
            string[] folder = NewFolder();
            TreeNode node = Open(folder);
            Outlook.MailItem mail = (Outlook.MailItem)Store.Current.CreateItem(Store.Current.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox), "mail");
            mail.Subject = "Signed contract!";
            mail.Body = "Please find it signed.";
            fixture.Ui(() => mail.Save());
            // The mail is made the explorer's selection. The dragged descriptor only carries a
            // .msg name and placeholder text.
            Store.Current.SetSelection(mail);
            try
            {
                DropIn(VirtualFile("Signed contract!.msg", "not read"), DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link, Center(pane.tvProject, fixture.Ui(() => node.Bounds)));
                fixture.WaitUntil(() => Files(folder).Count == 1, "the uploaded mail");
                JToken file = Files(folder).Single();
                // The upload is stored as an .eml of the selected mail with its subject in
                // emailInfo, and its name lacks the exclamation mark of the subject.
                Assert.Equal("Signed contract.eml", (string)file["name"]);
                Assert.Equal("message/rfc822", (string)file["contentType"]);
                Assert.Equal("Signed contract!", (string)file["emailInfo"]["subject"]);
            }
            finally
            {
                // The selection is cleared and the mail deleted even on failure, so later tests
                // see the Inbox unchanged.
                Store.Current.SetSelection();
                fixture.Ui(() => ((Redemption.RDOMail)mail).Delete(null));
            }
        }

        [Fact]
        public void DroppingAnItemOnARowChecksInANewVersionOrUploadsACopyWhenCheckedOut()
        {
            string[] folder = NewFolder("a.txt", "b.txt");
            Open(folder);
            DocumentList list = pane.documentListView;
            DropIn(VirtualFile("a.txt", "second text"), DragDropEffects.Copy, Center(list, fixture.Ui(() => Row("a.txt").Bounds)));
            // Dropping onto a row offers a check-in of a new version, in a form titled after that
            // document.
            frmVersion version = (frmVersion)OpenForm(SolsaRio.Properties.Resources.CheckInKey + " - a.txt");
            fixture.Ui(() => AddinFixture.Controls(version).OfType<TextBox>().First(t => t.Name == "txtVersionName").Text = "second");
            fixture.Click(version, SolsaRio.Properties.Resources.CheckInKey);
            string id = (string)Files(folder).First(f => (string)f["name"] == "a.txt")["id"];
            // The check-in is asynchronous, so the test waits until the server reports version 2.
            fixture.WaitUntil(() => (int)fixture.Server("GET", "files/" + id)["version"] == 2, "the new version");
            Assert.Equal(Base64("second text"), (string)fixture.Server("GET", "files/" + id + "?includeContent=true")["content"]);
            // One earlier version is listed, under the document's name.
            Assert.Equal(new[] { "a.txt" }, ((JArray)fixture.Server("GET", "files/" + id + "/versions")).Select(v => (string)v["name"]));

            string other = (string)Files(folder).First(f => (string)f["name"] == "b.txt")["id"];
            // Checked out on the server first, so dropping onto b.txt cannot add a version. The
            // pane offers to upload a copy instead.
            fixture.Server("POST", "files/" + other + "/checkOut");
            DropIn(VirtualFile("b.txt", "my copy"), DragDropEffects.Copy, Center(list, fixture.Ui(() => Row("b.txt").Bounds)));
            Assert.Equal("This document is already checked out by jsmith. Would you like to upload this file as \"b (1).txt\"?", fixture.Answer("Yes"));
            fixture.WaitUntil(() => Rows().Length == 3, "the uploaded copy in the list");
            // The copy gets " (1)" before the extension and sits beside the original.
            Assert.Equal(new[] { "a.txt", "b (1).txt", "b.txt" }, Names(folder));
            Assert.Equal(new[] { "a.txt", "b (1).txt", "b.txt" }, Rows());
        }

        [Fact]
        public void DocumentMenuFollowsTheSelection()
        {
            Open(NewFolder("a.txt", "b.txt"));
            DocumentList list = pane.documentListView;
            Select();
            // Copying with nothing selected leaves nothing to paste, which is why Paste is off
            // below.
            Key(Keys.Control | Keys.C);
            // Each item reads as its text, plus " hidden" when it is not Available and " off" when
            // it is disabled.
            Func<string[]> state = () => fixture.Ui(() => pane.cmsDocumentListview.Items.Cast<ToolStripItem>().Select(i => i.Text + (i.Available ? "" : " hidden") + (i.Enabled ? "" : " off")).ToArray());
            // A right-click on an unselected row selects that row before the menu shows.
            Click(fixture.Ui(() => list.Items[0].Text), MouseButtons.Right);
            Assert.Equal(new[] { list.Items[0].Text }, fixture.Ui(() => list.SelectedItems.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
            Assert.Equal(new[] { "Copy", "Delete", "Save", "Paste off", "Cut", "Attach to new email", "Edit Document Metadata", "View Document Version History", "Open" }, state());

            Select("a.txt", "b.txt");
            Show(pane.cmsDocumentListview, list, new Point(20, 30));
            // With two rows selected, the last three single-document items are disabled.
            Assert.Equal(new[] { "Edit Document Metadata off", "View Document Version History off", "Open off" }, state().Skip(6));
            Select("a.txt");
            Show(pane.cmsDocumentListview, list, new Point(20, 30));
            Assert.Equal(new[] { "Edit Document Metadata", "View Document Version History", "Open" }, state().Skip(6));
            Select();
            Show(pane.cmsDocumentListview, list, new Point(20, 30));
            // With no row selected, every item that acts on a selection is disabled, and Delete
            // and Cut are also hidden.
            Assert.Equal(new[] { "Copy off", "Delete hidden off", "Save off", "Paste off", "Cut hidden off", "Attach to new email off" }, state().Take(6));
            // Show leaves the menu open, so it is closed here for the next test.
            fixture.Ui(() => pane.cmsDocumentListview.Close());
        }

        [Fact]
        public void HidingThePaneSavesTheSortColumn()
        {
            UserSettings settings = UserSettings.getInstance();
            // The saved values are restored in finally, so other tests keep their sorting.
            int column = settings.SortDocColumn, direction = settings.SortDocDirection;
            try
            {
                // Picks a column other than the saved one: 3 when the saved column is 2, otherwise
                // 2. This way the saved value visibly changes.
                fixture.Ui(() => AddinFixture.Raise(pane.documentListView, "OnColumnClick", new ColumnClickEventArgs(column == 2 ? 3 : 2)));
                fixture.Ui(() =>
                {
                    AddinExpress.OL.ADXOlFormsCollectionItem item = fixture.Host.FormsManager.Items.First(i => i.FormClassName == "frmProjects");
                    // The pane is hidden and shown again; hiding it writes the settings file.
                    fixture.Host.FormsManager.HideForm(item, pane.Parent, false);
                    fixture.Host.FormsManager.ShowForm(item, pane.Parent);
                });
                Assert.Equal(column == 2 ? 3 : 2, (int)JObject.Parse(File.ReadAllText(Global.WorkingPath + "UserSettings.json"))["SortDocColumn"]);
            }
            finally
            {
                settings.SortDocColumn = column;
                settings.SortDocDirection = direction;
                settings.save();
            }
        }

        [Fact]
        public void DocumentsDeletedOnTheServerAreReportedByPreviewEditAndOpen()
        {
            string[] folder = NewFolder("a.txt", "b.txt");
            Open(folder);
            // Deletes on the server by the id held in the row's Tag, leaving the row in the pane.
            Func<string, string> delete = name => (string)fixture.Server("DELETE", "files/" + ((FileObject)Row(name).Tag).Id)["id"];
            delete("a.txt");
            Select("a.txt");
            // Through Begin, because the activation shows message boxes.
            fixture.Begin(() => AddinFixture.Raise(pane.documentListView, "OnItemActivate", EventArgs.Empty));
            Assert.Equal("The resource that you were looking for could not be found.", fixture.Answer());
            Assert.Equal("This file has been deleted from the Back Office database. Please refresh your Back Office view.", fixture.Answer());
            Menu("Edit Document Metadata");
            Assert.Equal("The resource that you were looking for could not be found.", fixture.Answer());
            Assert.Equal("The document selected has been deleted from the database. Unable to load document information.", fixture.Answer());
            // After the failed edit, the list is reloaded and a.txt is gone.
            fixture.WaitUntil(() => Rows().SequenceEqual(new[] { "b.txt" }), "the reloaded list");
            delete("b.txt");
            Select("b.txt");
            Menu("Open");
            Assert.Equal("The resource that you were looking for could not be found.", fixture.Answer());
            Assert.Equal("This file has been deleted from the Back Office database.", fixture.Answer());
            // After the failed open, the pane refreshes and the list empties.
            fixture.WaitUntil(() => pane.documentListView.Items.Count == 0, "the refreshed pane");
        }
    }
}
