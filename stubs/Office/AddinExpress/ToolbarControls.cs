// Stand-in for Add-in Express's AddinExpress.ToolbarControls (the control adapter frmTeamConnect creates).
using System.ComponentModel;
using OfficeStandIns;

namespace AddinExpress.ToolbarControls
{
    public class ADXWordControlAdapter : DesignerComponent
    {
        public ADXWordControlAdapter(IContainer container) : base(container)
        {
        }
    }
}
