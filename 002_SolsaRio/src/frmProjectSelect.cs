using Galsator.Common.Rest.Service;
using Galsator.Common.UI;

namespace SolsaRio
{
    /// <summary>
    /// The inspector pane's matter or entity chooser: the search form in selection mode, leaving
    /// the choice in selectedMatter or selectedEntity.
    /// </summary>
    public class frmProjectSelect : frmSearch
    {
        public frmProjectSelect() : base(OfficeServiceImpl.GetInstance(), false, null)
        {
        }
    }
}
