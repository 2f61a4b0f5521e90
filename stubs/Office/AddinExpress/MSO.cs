// Stand-in for Add-in Express's AddinExpress.MSO: the add-in module, Outlook item and application events, ribbon and command bars.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using OfficeStandIns;

namespace OfficeStandIns
{
    public class DesignerComponent : Component
    {
        protected DesignerComponent(IContainer container)
        {
            container?.Add(this);
        }
    }
}

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public interface IRibbonControl
    {
    }

    public enum ADXOlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderCalendar = 9,
        olFolderTasks = 13,
        ADXOlFolderCalendar = 9,
        ADXOlFolderTasks = 13
    }

    public enum ADXOfficeHostApp { }
    public enum ADXRibbons { }
    public enum ADXRibbonXControlSize { }
    public enum ADXOLSolutionFoldersScope { }
    public enum OutlookShutdownBehavior { }
    public enum ADXOlExplorerItemTypes { }
    public enum ADXOlInspectorItemTypes { }

    public class ADXAddinModule : Component
    {
        private const string AddinsKey = @"Software\Microsoft\Office\Outlook\Addins\";
        private static ADXAddinModule currentInstance;
        private object hostApplication;

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinBeginShutdown;

        public ADXAddinModule()
        {
            currentInstance = this;
        }

        public static ADXAddinModule CurrentInstance
        {
            get { return currentInstance; }
        }

        public object HostApplication
        {
            get { return hostApplication ?? Store.Current.Application; }
        }

        /// <summary>
        /// Stays 16 until SetHost gives a version, whereas Add-in Express reports the major version
        /// of the running Office host.
        /// </summary>
        public int HostMajorVersion { get; private set; } = 16;
        public OutlookShutdownBehavior OutlookShutdownBehavior { get; private set; }
        public string AddinName { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        /// <summary>
        /// Writes only the Outlook add-in key and ignores SupportedApps, whereas Add-in Express
        /// registers the add-in with each host application that SupportedApps names.
        /// </summary>
        public static void ADXRegister(Type t)
        {
            using (ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(t))
            using (RegistryKey key = module.RegistryRoot().CreateSubKey(AddinsKey + Marshal.GenerateProgIdForType(t)))
            {
                key.SetValue("FriendlyName", module.AddinName ?? t.Name);
                key.SetValue("LoadBehavior", 3);
            }
        }

        public static void ADXUnregister(Type t)
        {
            using (ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(t))
            {
                module.RegistryRoot().DeleteSubKeyTree(AddinsKey + Marshal.GenerateProgIdForType(t), false);
            }
        }

        private RegistryKey RegistryRoot()
        {
            return RegisterForAllUsers ? Registry.LocalMachine : Registry.CurrentUser;
        }

        public virtual void UninstallControls()
        {
        }

        public virtual IContainer GetContainer()
        {
            return Container;
        }

        #region Hosting (called by the host program, never by the add-in)
        public void SetHost(object application, int majorVersion, OutlookShutdownBehavior shutdownBehavior)
        {
            hostApplication = application;
            HostMajorVersion = majorVersion;
            OutlookShutdownBehavior = shutdownBehavior;
        }

        public void RaiseAddinInitialize()
        {
            AddinInitialize?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseAddinStartupComplete()
        {
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseAddinBeginShutdown()
        {
            AddinBeginShutdown?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }

    public class ADXOutlookItemsEvents
    {
        private static readonly List<ADXOutlookItemsEvents> connected = new List<ADXOutlookItemsEvents>();
        private readonly List<string> folderIds = new List<string>();

        public ADXOutlookItemsEvents(ADXAddinModule module)
        {
        }

        public virtual void ProcessItemAdd(object item)
        {
        }

        public virtual void ProcessItemChange(object item)
        {
        }

        /// <summary>
        /// eventsEnabled is ignored here, so item events start at once; in Add-in Express, that
        /// argument decides whether events are raised straight after connecting.
        /// </summary>
        public void ConnectTo(object folder, bool eventsEnabled)
        {
            if (folderIds.Count == 0)
            {
                Store.Current.ItemAdded += OnItemAdded;
                Store.Current.ItemChanged += OnItemChanged;
                connected.Add(this);
            }
            folderIds.Add(((MAPIFolder)folder).EntryID);
        }

        public void ConnectTo(ADXOlDefaultFolders folderType, bool eventsEnabled)
        {
            ConnectTo(Store.Current.GetDefaultFolder((OlDefaultFolders)(int)folderType), eventsEnabled);
        }

        public void RemoveConnection()
        {
            if (folderIds.Count > 0)
            {
                Store.Current.ItemAdded -= OnItemAdded;
                Store.Current.ItemChanged -= OnItemChanged;
                connected.Remove(this);
                folderIds.Clear();
            }
        }

        private void OnItemAdded(string folderId, object item)
        {
            if (folderIds.Contains(folderId))
                ProcessItemAdd(item);
        }

        private void OnItemChanged(string folderId, object item)
        {
            if (folderIds.Contains(folderId))
                ProcessItemChange(item);
        }

        #region Hosting (called by the host program, never by the add-in)
        public static ADXOutlookItemsEvents[] Connections
        {
            get { return connected.ToArray(); }
        }

        public string[] FolderEntryIDs
        {
            get { return folderIds.ToArray(); }
        }
        #endregion
    }

    public class ADXOutlookAppEvents : DesignerComponent
    {
        public event EventHandler Quit;

        public ADXOutlookAppEvents(IContainer container) : base(container)
        {
        }

        #region Hosting (called by the host program, never by the add-in)
        public void RaiseQuit()
        {
            Quit?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }

    public class ADXOLSolutionModule : DesignerComponent
    {
        public ADXOLSolutionModule(IContainer container) : base(container)
        {
        }

        public ADXOLSolutionFoldersScope FoldersScope { get; set; }
        public int NavigationPanePosition { get; set; }
    }

    public class ADXCommandBar : DesignerComponent
    {
        protected ADXCommandBar(IContainer container) : base(container)
        {
        }

        public string CommandBarTag { get; set; }
        public List<ADXCommandBarControl> Controls { get; } = new List<ADXCommandBarControl>();
        public ADXOfficeHostApp SupportedApps { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
    }

    public class ADXContextMenu : ADXCommandBar
    {
        public ADXContextMenu(IContainer container) : base(container)
        {
        }
    }

    public class ADXCommandBarControl : DesignerComponent
    {
        protected ADXCommandBarControl(IContainer container) : base(container)
        {
        }

        public string Caption { get; set; }
        public string ControlTag { get; set; }
        public ADXOlExplorerItemTypes OlExplorerItemTypes { get; set; }
        public ADXOlInspectorItemTypes OlInspectorItemTypes { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
    }

    public class ADXCommandBarPopup : ADXCommandBarControl
    {
        public ADXCommandBarPopup(IContainer container) : base(container)
        {
        }
    }

    public class ADXRibbonTab : DesignerComponent
    {
        public ADXRibbonTab(IContainer container) : base(container)
        {
        }

        public string Caption { get; set; }
        public string Id { get; set; }
        public List<ADXRibbonGroup> Controls { get; } = new List<ADXRibbonGroup>();
        public ADXRibbons Ribbons { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class ADXRibbonGroup : DesignerComponent
    {
        public ADXRibbonGroup(IContainer container) : base(container)
        {
        }

        public string Caption { get; set; }
        public string Id { get; set; }
        public List<ADXRibbonButton> Controls { get; } = new List<ADXRibbonButton>();
        public Color ImageTransparentColor { get; set; }
        public ADXRibbons Ribbons { get; set; }
    }

    public class ADXRibbonButton : DesignerComponent
    {
        public event ADXRibbonOnAction_EventHandler OnClick;

        public ADXRibbonButton(IContainer container) : base(container)
        {
        }

        public string Caption { get; set; }
        public string Id { get; set; }
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public bool Enabled { get; set; } = true;

        #region Hosting (called by the host program, never by the add-in)
        public void RaiseOnClick()
        {
            // Handlers get a null control and pressed set to false, whereas Add-in Express passes
            // the IRibbonControl that was clicked.
            OnClick?.Invoke(this, null, false);
        }
        #endregion
    }
}
