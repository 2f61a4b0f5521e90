using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galsator.Common.UI
{
    /// <summary>
    /// Searches matters (of the chosen matter type) or entities by text. With addToFilter the
    /// chosen result is added to the chosen filter and the caller's refresh runs; without it the
    /// chosen result is left in selectedMatter or selectedEntity.
    /// </summary>
    public class frmSearch : Form
    {
        public Matter selectedMatter;
        public Entity selectedEntity;

        private IOfficeService officeService;
        private bool addToFilter;
        private Action refresh;

        private RadioButton rbMatters;
        private RadioButton rbEntities;
        private ComboBox cboType;
        private TextBox txtSearch;
        private Button cbSearch;
        private ListBox lstResults;
        private Label lblFilter;
        private ComboBox cboFilter;
        private Button cbAdd;
        private Button cbCancel;

        public frmSearch(IOfficeService officeService, bool addToFilter, Action refresh)
        {
            this.officeService = officeService;
            this.addToFilter = addToFilter;
            this.refresh = refresh;
            InitializeComponent();
            lblFilter.Visible = addToFilter;
            cboFilter.Visible = addToFilter;
            cbAdd.Text = addToFilter ? "Add" : "Select";
        }

        private void frmSearch_Load(object sender, EventArgs e)
        {
            cboType.Items.AddRange(officeService.GetMatterTypes().ToArray());
            if (cboType.Items.Count > 0)
            {
                cboType.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// A change of kind or matter type clears the results and lists the filters that fit.
        /// </summary>
        private void kind_Changed(object sender, EventArgs e)
        {
            cboType.Enabled = rbMatters.Checked;
            lstResults.Items.Clear();
            cboFilter.Items.Clear();
            if (!addToFilter)
            {
                return;
            }
            if (rbEntities.Checked)
            {
                cboFilter.Items.AddRange(officeService.GetEntityFilters().ToArray());
            }
            else if (cboType.SelectedItem != null)
            {
                cboFilter.Items.AddRange(officeService.GetMatterFilters((MatterType)cboType.SelectedItem).ToArray());
            }
            if (cboFilter.Items.Count > 0)
            {
                cboFilter.SelectedIndex = 0;
            }
        }

        private void cbSearch_Click(object sender, EventArgs e)
        {
            lstResults.Items.Clear();
            int pageSize = UserSettings.getInstance().PageSize;
            if (rbEntities.Checked)
            {
                lstResults.Items.AddRange(officeService.searchEntities(new EntitySearch { SearchText = txtSearch.Text }, 1, pageSize).ToArray());
            }
            else if (cboType.SelectedItem != null)
            {
                MatterSearch search = new MatterSearch { SearchText = txtSearch.Text, TypeId = ((MatterType)cboType.SelectedItem).Id };
                lstResults.Items.AddRange(officeService.searchMatters(search, 1, pageSize).ToArray());
            }
        }

        private void cbAdd_Click(object sender, EventArgs e)
        {
            selectedMatter = lstResults.SelectedItem as Matter;
            selectedEntity = lstResults.SelectedItem as Entity;
            if (lstResults.SelectedItem == null || (addToFilter && cboFilter.SelectedItem == null))
            {
                return;
            }
            if (addToFilter)
            {
                Filter filter = (Filter)cboFilter.SelectedItem;
                if (selectedMatter != null)
                {
                    officeService.addMatterToFilter(((MatterType)cboType.SelectedItem).Id, filter.Id, new ItemIdentifier { Id = selectedMatter.Id });
                }
                else
                {
                    officeService.addEntityToFilter(filter.Id, new ItemIdentifier { Id = selectedEntity.Id });
                }
                refresh();
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            rbMatters = new RadioButton();
            rbEntities = new RadioButton();
            cboType = new ComboBox();
            txtSearch = new TextBox();
            cbSearch = new Button();
            lstResults = new ListBox();
            lblFilter = new Label();
            cboFilter = new ComboBox();
            cbAdd = new Button();
            cbCancel = new Button();
            SuspendLayout();
            // 
            // rbMatters
            // 
            rbMatters.AutoSize = true;
            rbMatters.Checked = true;
            rbMatters.Location = new Point(12, 12);
            rbMatters.Name = "rbMatters";
            rbMatters.TabIndex = 0;
            rbMatters.Text = "Matters";
            rbMatters.CheckedChanged += kind_Changed;
            // 
            // rbEntities
            // 
            rbEntities.AutoSize = true;
            rbEntities.Location = new Point(100, 12);
            rbEntities.Name = "rbEntities";
            rbEntities.TabIndex = 1;
            rbEntities.Text = "Entities";
            // 
            // cboType
            // 
            cboType.DisplayMember = "Name";
            cboType.DropDownStyle = ComboBoxStyle.DropDownList;
            cboType.Location = new Point(12, 38);
            cboType.Name = "cboType";
            cboType.Size = new Size(360, 21);
            cboType.TabIndex = 2;
            cboType.SelectedIndexChanged += kind_Changed;
            // 
            // txtSearch
            // 
            txtSearch.Location = new Point(12, 66);
            txtSearch.Name = "txtSearch";
            txtSearch.Size = new Size(279, 20);
            txtSearch.TabIndex = 3;
            // 
            // cbSearch
            // 
            cbSearch.Location = new Point(297, 64);
            cbSearch.Name = "cbSearch";
            cbSearch.Size = new Size(75, 23);
            cbSearch.TabIndex = 4;
            cbSearch.Text = "Search";
            cbSearch.Click += cbSearch_Click;
            // 
            // lstResults
            // 
            lstResults.DisplayMember = "Name";
            lstResults.Location = new Point(12, 94);
            lstResults.Name = "lstResults";
            lstResults.Size = new Size(360, 186);
            lstResults.TabIndex = 5;
            lstResults.DoubleClick += cbAdd_Click;
            // 
            // lblFilter
            // 
            lblFilter.AutoSize = true;
            lblFilter.Location = new Point(12, 292);
            lblFilter.Name = "lblFilter";
            lblFilter.Text = "Add to filter:";
            // 
            // cboFilter
            // 
            cboFilter.DisplayMember = "Name";
            cboFilter.DropDownStyle = ComboBoxStyle.DropDownList;
            cboFilter.Location = new Point(90, 289);
            cboFilter.Name = "cboFilter";
            cboFilter.Size = new Size(282, 21);
            cboFilter.TabIndex = 6;
            // 
            // cbAdd
            // 
            cbAdd.Location = new Point(216, 320);
            cbAdd.Name = "cbAdd";
            cbAdd.Size = new Size(75, 23);
            cbAdd.TabIndex = 7;
            cbAdd.Click += cbAdd_Click;
            // 
            // cbCancel
            // 
            cbCancel.DialogResult = DialogResult.Cancel;
            cbCancel.Location = new Point(297, 320);
            cbCancel.Name = "cbCancel";
            cbCancel.Size = new Size(75, 23);
            cbCancel.TabIndex = 8;
            cbCancel.Text = "Cancel";
            // 
            // frmSearch
            // 
            AcceptButton = cbSearch;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cbCancel;
            ClientSize = new Size(384, 355);
            Controls.Add(rbMatters);
            Controls.Add(rbEntities);
            Controls.Add(cboType);
            Controls.Add(txtSearch);
            Controls.Add(cbSearch);
            Controls.Add(lstResults);
            Controls.Add(lblFilter);
            Controls.Add(cboFilter);
            Controls.Add(cbAdd);
            Controls.Add(cbCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmSearch";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Search";
            Load += frmSearch_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
