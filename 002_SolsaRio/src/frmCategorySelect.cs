/*
 * Offers the server's types for one kind of item as a checked list and returns the ticked ones.
 * The selection mode decides which IOfficeService call fills the list, and an unknown mode gives
 * an empty list. Types in the previous selection, matched by Type.Id, start ticked. OK copies the
 * ticked entries in list order into newSelections, marks the first as primary and clears
 * isCancelled. Cancel or Escape leaves isCancelled true and newSelections null.
 */
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SolsaRio
{
    /// <summary>
    /// Ticks the categories of an appointment, a task or a mail (by frmDetailsFlat's selection
    /// mode) among the server's types of that kind. The first ticked type is the primary one.
    /// </summary>
    public class frmCategorySelect : Form
    {
        public bool isCancelled = true;
        public List<SelectedType> newSelections;

        private CheckedListBox lstTypes;
        private Button cbOk;
        private Button cbCancel;

        public frmCategorySelect(List<SelectedType> previous, int selectionMode, IOfficeService officeService)
        {
            InitializeComponent();
            List<AbstractType> types = new List<AbstractType>();
            if (selectionMode == frmDetailsFlat.APPOINTMENT_MODE)
            {
                types.AddRange(officeService.GetAppointmentTypes());
            }
            else if (selectionMode == frmDetailsFlat.TASK_MODE)
            {
                types.AddRange(officeService.GetTaskTypes());
            }
            else if (selectionMode == frmDetailsFlat.MAIL_MODE)
            {
                types.AddRange(officeService.GetFileTypes());
            }
            foreach (AbstractType type in types)
            {
                // Each entry wraps its type in a new SelectedType; previous only decides whether
                // the entry starts ticked.
                lstTypes.Items.Add(new SelectedType(type, false), previous != null && previous.Exists(p => p.Type.Id == type.Id));
            }
        }

        private void cbOk_Click(object sender, EventArgs e)
        {
            // With nothing ticked, OK still returns an empty list and clears isCancelled.
            newSelections = lstTypes.CheckedItems.Cast<SelectedType>().ToList();
            if (newSelections.Count > 0)
            {
                // The primary type follows list order, not the order of ticking: if the second and
                // fourth types are ticked, the second becomes primary.
                newSelections[0].isPrimary = true;
            }
            isCancelled = false;
            Close();
        }

        private void InitializeComponent()
        {
            lstTypes = new CheckedListBox();
            cbOk = new Button();
            cbCancel = new Button();
            SuspendLayout();
            // 
            // lstTypes
            // 
            lstTypes.CheckOnClick = true;
            lstTypes.Location = new Point(12, 12);
            lstTypes.Name = "lstTypes";
            lstTypes.Size = new Size(260, 184);
            lstTypes.TabIndex = 0;
            // 
            // cbOk
            // 
            cbOk.Location = new Point(116, 206);
            cbOk.Name = "cbOk";
            cbOk.Size = new Size(75, 23);
            cbOk.Text = "OK";
            cbOk.Click += cbOk_Click;
            // 
            // cbCancel
            // 
            cbCancel.DialogResult = DialogResult.Cancel;
            cbCancel.Location = new Point(197, 206);
            cbCancel.Name = "cbCancel";
            cbCancel.Size = new Size(75, 23);
            cbCancel.Text = Properties.Resources.CancelKey;
            // 
            // frmCategorySelect
            // 
            AcceptButton = cbOk;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cbCancel;
            ClientSize = new Size(284, 241);
            Controls.Add(lstTypes);
            Controls.Add(cbOk);
            Controls.Add(cbCancel);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "frmCategorySelect";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = Properties.Resources.CategoryKey;
            ResumeLayout(false);
        }
    }
}
