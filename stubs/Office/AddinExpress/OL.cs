// Stand-in for Add-in Express's AddinExpress.OL: the Outlook forms manager, its items and the pane form base class.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using OfficeStandIns;

namespace AddinExpress.OL
{
    public delegate void ADXEnterEventHandler(object sender, ADXEnterEventArgs e);

    public class ADXEnterEventArgs : EventArgs
    {
    }

    public enum ADXOlCachingStrategy
    {
        OneInstanceForAllFolders
    }

    public enum ADXOlExplorerAllowedDropRegions { }
    public enum ADXOlExplorerItemTypes { }
    public enum ADXOlExplorerLayout { }
    public enum ADXOlInspectorItemTypes { }
    public enum ADXOlInspectorLayout { }

    public class ADXOlFormsManager : DesignerComponent
    {
        public ADXOlFormsManager(IContainer container) : base(container)
        {
        }

        public List<ADXOlFormsCollectionItem> Items { get; } = new List<ADXOlFormsCollectionItem>();

        public void SetOwner(ADXAddinModule owner)
        {
            Owner = owner;
        }

        #region Hosting (called by the host program, never by the add-in)
        public ADXAddinModule Owner { get; private set; }

        public ADXOlForm ShowForm(ADXOlFormsCollectionItem item, Control parent)
        {
            // One form is kept per parent control whatever Cached says, whereas Add-in Express
            // with OneInstanceForAllFolders reuses one instance across the folders of an explorer.
            ADXOlForm form = item.instances.FirstOrDefault(f => f.Parent == parent);
            if (form == null)
            {
                Type type = Owner.GetType().Assembly.GetTypes().First(t => typeof(ADXOlForm).IsAssignableFrom(t) && (t.FullName == item.FormClassName || t.Name == item.FormClassName));
                form = (ADXOlForm)Activator.CreateInstance(type);
                form.TopLevel = false;
                form.FormBorderStyle = FormBorderStyle.None;
                form.Dock = DockStyle.Fill;
                parent.Controls.Add(form);
                item.instances.Add(form);
                // Mono raises no Enter for a form inside another window, but does for its parent, also when the
                // host only selects, adds or removes the page: once the event is handled, ADXEnter is raised
                // if the focus has come into the form from outside it (a form without a window has no focus).
                Action check = () =>
                {
                    bool entered = !form.focused && form.ContainsFocus;
                    form.focused = form.ContainsFocus;
                    if (entered)
                        form.RaiseEnter();
                };
                EventHandler moved = (s, e) => { if (form.IsHandleCreated) form.BeginInvoke(check); else form.focused = false; };
                parent.Enter += moved;
                parent.Leave += moved;
            }
            if (!form.shown)
            {
                form.shown = true;
                form.Show();
                form.RaiseAfterFormShow();
            }
            return form;
        }

        public void HideForm(ADXOlFormsCollectionItem item, Control parent, bool close)
        {
            ADXOlForm form = item.instances.FirstOrDefault(f => f.Parent == parent);
            if (form == null)
                return;
            if (form.shown)
            {
                form.shown = false;
                form.Hide();
                form.RaiseAfterFormHide();
            }
            if (close)
            {
                item.instances.Remove(form);
                form.Close();
                form.Dispose();
            }
        }
        #endregion
    }

    public class ADXOlFormsCollectionItem : DesignerComponent
    {
        internal readonly List<ADXOlForm> instances = new List<ADXOlForm>();

        public ADXOlFormsCollectionItem(IContainer container) : base(container)
        {
        }

        public bool AlwaysShowHeader { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsDragDropAllowed { get; set; }
        public ADXOlCachingStrategy Cached { get; set; }
        public ADXOlExplorerAllowedDropRegions ExplorerAllowedDropRegions { get; set; }
        public ADXOlExplorerItemTypes ExplorerItemTypes { get; set; }
        public ADXOlExplorerLayout ExplorerLayout { get; set; }
        public ADXOlInspectorItemTypes InspectorItemTypes { get; set; }
        public ADXOlInspectorLayout InspectorLayout { get; set; }
        public string FormClassName { get; set; }
        public string FolderName { get; set; }

        public ADXOlForm GetCurrentForm()
        {
            // Returns the most recently created instance that is still open, whereas Add-in
            // Express returns the instance shown in the active Outlook window.
            return instances.LastOrDefault();
        }

        public int FormInstanceCount
        {
            get { return instances.Count; }
        }
    }

    public class ADXOlForm : Form
    {
        public delegate void ADXAfterFormHideEventHandler(object sender, ADXAfterFormHideEventArgs e);
        public delegate void AfterFormShow_EventHandler();
        public delegate void ADXInspectorActivateEventHandler(object sender, ADXInspectorActivateEventArgs args);

        public class ADXAfterFormHideEventArgs : EventArgs
        {
        }

        public class ADXInspectorActivateEventArgs : EventArgs
        {
        }

        internal bool shown, focused;

        public event ADXAfterFormHideEventHandler ADXAfterFormHide;
        public event AfterFormShow_EventHandler ADXAfterFormShow;
        public event ADXInspectorActivateEventHandler ADXInspectorActivate;
        public event ADXEnterEventHandler ADXEnter;

        public object OutlookAppObj
        {
            get { return ADXAddinModule.CurrentInstance.HostApplication; }
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            RaiseEnter();
        }

        internal void RaiseEnter()
        {
            ADXEnter?.Invoke(this, new ADXEnterEventArgs());
        }

        #region Hosting (called by the host program, never by the add-in)
        public void RaiseAfterFormShow()
        {
            ADXAfterFormShow?.Invoke();
        }

        public void RaiseAfterFormHide()
        {
            ADXAfterFormHide?.Invoke(this, new ADXAfterFormHideEventArgs());
        }

        public void RaiseInspectorActivate()
        {
            ADXInspectorActivate?.Invoke(this, new ADXInspectorActivateEventArgs());
        }
        #endregion
    }
}
