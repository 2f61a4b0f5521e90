using System.Linq;
using Galsator.Common.Helpers;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIns;
using Xunit;

namespace Tests
{
    [Collection("Addin")]
    public class AddinLifecycleTests
    {
        private readonly AddinFixture fixture;

        public AddinLifecycleTests(AddinFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void StartupSignsInAndPullsTheCalendar()
        {
            Assert.Equal(Global.AddinState.AUTHENTICATED, Global.AddInState);
            fixture.WaitUntil(() => Store.Current.GetDefaultFolder(OlDefaultFolders.olFolderCalendar).Folders.Cast<MAPIFolder>().Any(f => f.Items.Count > 0), "synced appointments");
        }
    }
}
