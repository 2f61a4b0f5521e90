/*
 * Builds a metadata form in code and saves edits to the name and author through IOfficeService.
 * Each addRow call places a label and its field on the next 26-pixel row, so the order of calls in
 * InitializeComponent is the order on screen. Project, type, size, dates and last modifier are
 * read-only or disabled, and only the name and author are written back. After a save, the owner's
 * document list is reloaded for the tree's selected node, and then the form closes.
 */
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SolsaRio
{
    /// <summary>
    /// A document's metadata. The documents pane fills the fields; the name and the author can be
    /// changed and saved, after which the pane's document list is reloaded. Each date shows in a
    /// date picker and a time picker.
    /// </summary>
    public class frmDocumentEdit : Form
    {
        private FileObject doc;
        private ProjectTree tree;
        private frmProjects owner;
        private IOfficeService officeService;

        public TextBox nameField;
        public TextBox projectField;
        public TextBox typeField;
        public TextBox sizeField;
        public TextBox authorNameTextBox;
        public DateTimePicker createdDatePicker;
        public DateTimePicker createdOnPicker;
        public DateTimePicker modifiedDatePicker;
        public DateTimePicker modifiedOnPicker;
        public TextBox lastModifiedTextBox;
        private int rows;
        private Button cbSave;
        private Button cbCancel;

        public frmDocumentEdit(FileObject doc, ProjectTree tree, List<FileType> types, frmProjects owner, IOfficeService officeService)
        {
            this.doc = doc;
            this.tree = tree;
            this.owner = owner;
            this.officeService = officeService;
            InitializeComponent();
        }

        private void cbSave_Click(object sender, EventArgs e)
        {
            if (nameField.Text.Trim() == "")
            {
                Global.ShowWarning(Properties.Resources.BlankFileNameKey);
                return;
            }
            // The name is stored trimmed; the author is stored exactly as typed and may be empty.
            doc.Name = nameField.Text.Trim();
            doc.AuthorName = authorNameTextBox.Text;
            // doc is changed in memory before UpdateFile is called, so the object already holds
            // the new values when the call runs.
            officeService.UpdateFile(doc);
            owner.loadDocuments(tree.SelectedNode);
            Close();
        }

        /// <summary>
        /// Adds one labelled row below the previous one; a second control takes the right half.
        /// </summary>
        private void addRow(string label, Control field, Control second = null)
        {
            // rows counts the rows placed so far, so row n (counting from 0) sits at y = 12 + 26n;
            // the eighth row is at 12 + 26·7 = 194. The label is moved down 3 pixels to line up
            // with the field's text.
            int y = 12 + 26 * rows++;
            Controls.Add(new Label { Text = label, AutoSize = true, Location = new Point(12, y + 3) });
            field.Location = new Point(120, y);
            // A single field spans 292 pixels, from 120 to 412; a pair gets 143 pixels each, with
            // the second starting at 269, which leaves a 6-pixel gap.
            field.Width = second == null ? 292 : 143;
            Controls.Add(field);
            if (second != null)
            {
                second.Location = new Point(269, y);
                second.Width = 143;
                Controls.Add(second);
            }
        }

        private void InitializeComponent()
        {
            nameField = new TextBox();
            projectField = new TextBox { ReadOnly = true };
            typeField = new TextBox { ReadOnly = true };
            sizeField = new TextBox { ReadOnly = true };
            authorNameTextBox = new TextBox();
            createdDatePicker = new DateTimePicker { Enabled = false, Format = DateTimePickerFormat.Short };
            createdOnPicker = new DateTimePicker { Enabled = false, Format = DateTimePickerFormat.Time };
            modifiedDatePicker = new DateTimePicker { Enabled = false, Format = DateTimePickerFormat.Short };
            modifiedOnPicker = new DateTimePicker { Enabled = false, Format = DateTimePickerFormat.Time };
            lastModifiedTextBox = new TextBox { ReadOnly = true };
            cbSave = new Button();
            cbCancel = new Button();
            SuspendLayout();
            addRow(Properties.Resources.FileNameKey, nameField);
            addRow("Matter / Entity", projectField);
            addRow("File Type", typeField);
            addRow(Properties.Resources.SizeKey, sizeField);
            addRow(Properties.Resources.AuthorKey, authorNameTextBox);
            addRow(Properties.Resources.DateCreatedKey, createdDatePicker, createdOnPicker);
            addRow(Properties.Resources.ModifiedDateKey, modifiedDatePicker, modifiedOnPicker);
            addRow("Last Modified By", lastModifiedTextBox);
            // 
            // cbSave
            // 
            cbSave.Location = new Point(256, 252);
            cbSave.Name = "cbSave";
            cbSave.Size = new Size(75, 23);
            cbSave.Text = Properties.Resources.BtnSaveKey;
            cbSave.Click += cbSave_Click;
            // 
            // cbCancel
            // 
            cbCancel.Location = new Point(337, 252);
            cbCancel.Name = "cbCancel";
            cbCancel.Size = new Size(75, 23);
            cbCancel.Text = Properties.Resources.CancelKey;
            cbCancel.Click += (s, e) => Close();
            // 
            // frmDocumentEdit
            // 
            AcceptButton = cbSave;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cbCancel;
            ClientSize = new Size(424, 287);
            Controls.Add(cbSave);
            Controls.Add(cbCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmDocumentEdit";
            ShowIcon = false;
            Text = "Edit Document Metadata";
            ResumeLayout(false);
        }
    }
}
