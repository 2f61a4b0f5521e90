/*
 * Drives the document side of the shared REST service against the fixture's server: folder
 * browsing and creation, the full file lifecycle, check-out and check-in with versions, and the
 * recently viewed list. Each test starts from seeded records with fixed ids and checks the
 * server's state through later service calls, so the assertions depend on the order of calls
 * within a test. An empty Fixture.Errors shows that no call reached the error handler.
 */
using System.Linq;
using System.Text;
using Galsator.Common.Rest.Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Library jobs J8-J10 and J16: folders, files, check-out and check-in with versions, recently viewed files.
    /// </summary>
    public class RestDocumentTests : RestTests
    {
        public RestDocumentTests(RestServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void BrowsesAndCreatesFolders()
        {
            // The matter's FolderId leads to its root folder. Before the create it has one child,
            // and afterwards both names are listed in this order.
            var root = Service.GetFolder(Service.GetMatter("M1").FolderId);
            Assert.Equal(new[] { "Correspondence" }, Service.GetChildFolders(root).Select(f => f.Name));
            var id = Service.CreateFolder(new FolderObject { Name = "Pleadings", ParentId = root.Id });
            Assert.Equal("Pleadings", Service.GetFolder(id).Name);
            Assert.Equal(new[] { "Correspondence", "Pleadings" }, Service.GetChildFolders(root).Select(f => f.Name));
        }

        [Fact]
        public void CreatesReadsUpdatesCopiesMovesAndDeletesFiles()
        {
            var matter = Service.GetMatter("M6");
            var root = Service.GetFolder(matter.FolderId);
            var sub = Service.GetChildFolders(root).Single();
            Assert.Equal(new[] { "Notes M6.txt", "Budget M6.csv" }, Service.GetFiles(matter).Select(f => f.Name));
            Assert.Equal("Letter to client.eml", Service.GetFiles(sub).Single().Name);
            Assert.Equal(new[] { "document", "email", "spreadsheet" }, Service.GetFileTypes().Select(t => t.Id));
            // The content is UTF-8, so "First draft" is 11 bytes, which is the Size checked below.
            // The content type and author are never set here, so they must come from the server.
            var id = Service.CreateFile(new FileObject { Name = "Memo.txt", FolderId = root.Id, Content = new FileContent { Content = Encoding.UTF8.GetBytes("First draft") } });
            // Passing true is how these tests get file.Content filled. Calls that only need
            // metadata, such as Name, leave it out.
            var file = Service.GetFile(id, true);
            Assert.Equal("First draft", Text(file.Content.Content));
            Assert.Equal("text/plain", file.ContentType);
            Assert.Equal(11, file.Size);
            Assert.Equal("John Smith", file.AuthorName);
            Assert.Null(file.CheckedOutBy);
            file.Name = "Memo for client.txt";
            Service.UpdateFile(file);
            Assert.Equal("Memo for client.txt", Service.GetFile(id).Name);
            // The copy is taken before the move, so it keeps the original content under its own
            // id. After the move the subfolder lists its seeded file, the moved file and the copy,
            // in that order. Deleting the moved file leaves the copy readable.
            var copy = Service.CopyFile(file, sub);
            Service.MoveFile(file, sub);
            Assert.Equal(new[] { "D-M6-3", id, copy }, Service.GetFiles(sub).Select(f => f.Id));
            Service.DeleteFile(file);
            Assert.Equal(new[] { "D-M6-3", copy }, Service.GetFiles(sub).Select(f => f.Id));
            Assert.Equal("First draft", Text(Service.GetFile(copy, true).Content.Content));
            Assert.Empty(Fixture.Errors);
        }

        [Fact]
        public void ChecksOutChecksInAndUndoesWithVersions()
        {
            var file = Service.GetFile("D-M4-2");
            // Check-out records the signed-in user. Undoing it clears that user without creating a
            // version, as the empty GetPreviousVersions confirms.
            Service.CheckOut(file);
            Assert.Equal("jsmith", Service.GetFile(file.Id).CheckedOutBy);
            Service.UndoCheckOut(file.Id);
            Assert.Null(Service.GetFile(file.Id).CheckedOutBy);
            Assert.Empty(Service.GetPreviousVersions(file));

            Service.CheckOut(file);
            // The check-in content is tied to the file through FileId. file was read before any
            // change, so file.Size is the old size, and the single previous version must match it
            // both in metadata and in the length of its bytes.
            var content = new FileContent { FileId = file.Id, Content = Encoding.UTF8.GetBytes("item,amount\nfees,15000\n") };
            Service.CheckIn(new FileCheckIn { Content = content, VersionName = "Fees revised" });
            var current = Service.GetFile(file.Id, true);
            Assert.Equal("item,amount\nfees,15000\n", Text(current.Content.Content));
            Assert.False(current.CheckedOut);
            Assert.Null(current.CheckedOutBy);
            var previous = Service.GetPreviousVersions(file).Single();
            Assert.Equal(file.Size, previous.Size);
            Assert.Equal(file.Size, Service.GetFile(previous.Id, true).Content.Content.Length);
            Assert.Empty(Fixture.Errors);
        }

        [Fact]
        public void ListsRecentlyViewedFilesNewestFirst()
        {
            Service.GetFile("D-M5-1", true);
            Service.GetFile("D-M4-1", true);
            // A fetch without content is not counted as a view: after it, D-M4-1 is still newest.
            // The fetch with content at the next step moves D-M5-1 back to the front.
            Service.GetFile("D-M5-1", false);
            Assert.Equal(new[] { "D-M4-1", "D-M5-1" }, Service.GetRecentlyViewedFiles().Take(2).Select(f => f.Id));
            Service.GetFile("D-M5-1", true);
            Assert.Equal(new[] { "D-M5-1", "D-M4-1" }, Service.GetRecentlyViewedFiles().Take(2).Select(f => f.Id));
        }
    }
}
