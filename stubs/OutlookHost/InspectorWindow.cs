// Stand-in for Outlook's inspector window: subject, dates and body of one item, Save, and the add-in's inspector panes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.OL;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIns
{
    public class InspectorWindow : Form
    {
        private readonly OutlookHost host;
        private readonly TextBox subject = new TextBox { Dock = DockStyle.Top };
        private readonly DateTimePicker start = new DateTimePicker { Dock = DockStyle.Top, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm" };
        private readonly DateTimePicker end = new DateTimePicker { Dock = DockStyle.Top, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm" };
        private readonly TextBox body = new TextBox { Dock = DockStyle.Fill, Multiline = true };
        private readonly TabControl panes = new TabControl { Dock = DockStyle.Right, Width = 480 };
        private readonly Dictionary<ADXOlFormsCollectionItem, TabPage> panePages = new Dictionary<ADXOlFormsCollectionItem, TabPage>();

        public InspectorWindow(OutlookHost host, object item)
        {
            this.host = host;
            Item = item;
            Inspector = Store.Current.OpenInspector(item);
            Text = ItemFields.Kind(item) + ": " + ((OutlookItem)item).Subject;
            Size = new Size(1000, 640);
            subject.Text = ((OutlookItem)item).Subject;
            body.Text = ((OutlookItem)item).Body;
            DateTime[] dates = ItemFields.Dates(item);
            if (dates != null)
            {
                start.Value = dates[0];
                end.Value = dates[1];
            }
            start.Visible = end.Visible = dates != null;
            Button save = new Button { Text = "Save && Close", Dock = DockStyle.Top };
            save.Click += (s, e) => { Save(); Close(); };
            Controls.Add(body);
            Controls.Add(end);
            Controls.Add(start);
            Controls.Add(subject);
            Controls.Add(save);
            Controls.Add(panes);
        }

        public object Item { get; }
        public Inspector Inspector { get; }

        public IEnumerable<ADXOlForm> Panes
        {
            get { return panePages.Values.SelectMany(p => p.Controls.OfType<ADXOlForm>()); }
        }

        public string Subject
        {
            get { return subject.Text; }
            set { subject.Text = value; }
        }

        public DateTime Start
        {
            get { return start.Value; }
            set { start.Value = value; }
        }

        public DateTime End
        {
            get { return end.Value; }
            set { end.Value = value; }
        }

        public void Save()
        {
            ItemFields.Save(Item, subject.Text, start.Value, end.Value, body.Text);
        }

        /// <summary>Shows the inspector panes whose item types match this item (the add-in gives 2 for appointments, 2048 for tasks), raising ADXAfterFormShow, then ADXInspectorActivate.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Only appointments and tasks get a nonzero kind here. So no inspector pane is ever
            // shown for a mail or any other item, whereas Add-in Express shows a pane in any
            // inspector whose item type is among the pane's InspectorItemTypes.
            int kind = Item is AppointmentItem ? 2 : Item is TaskItem ? 2048 : 0;
            ADXOlFormsManager manager = host.FormsManager;
            if (manager == null)
                return;
            foreach (ADXOlFormsCollectionItem item in manager.Items.Where(i => i.Enabled && !string.IsNullOrEmpty(i.FormClassName) && ((int)i.InspectorItemTypes & kind) != 0))
            {
                TabPage page = new TabPage(item.FormClassName);
                panePages[item] = page;
                panes.TabPages.Add(page);
                manager.ShowForm(item, page);
            }
            foreach (ADXOlForm pane in Panes)
                pane.RaiseInspectorActivate();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            foreach (ADXOlForm pane in Panes)
                pane.RaiseInspectorActivate();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            foreach (KeyValuePair<ADXOlFormsCollectionItem, TabPage> pane in panePages)
                host.FormsManager.HideForm(pane.Key, pane.Value, true);
            Store.Current.CloseInspector(Item);
            base.OnFormClosed(e);
        }
    }
}
