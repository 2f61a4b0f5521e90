// Stand-in for Outlook as the add-in's host: loads an add-in module, drives its lifecycle, ribbon, panes and inspectors over the in-memory store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIns
{
    public class OutlookHost
    {
        private bool shutDown;

        public OutlookHost(ADXAddinModule module)
        {
            Module = module;
            Explorer = new ExplorerWindow(this);
            Store.Current.DisplayRequested += OnDisplayRequested;
            Store.Current.CurrentFolderChanged += OnCurrentFolderChanged;
            module.SetHost(Store.Current.Application, 16, default(OutlookShutdownBehavior));
            module.RaiseAddinInitialize();
            module.RaiseAddinStartupComplete();
        }

        public ADXAddinModule Module { get; }
        public ExplorerWindow Explorer { get; }

        /// <summary>Loads the add-in, resolving its references by name from its own folder, and starts its module.</summary>
        public static OutlookHost Start(string assemblyPath, string className)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(assemblyPath));
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string path = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            Assembly assembly = Assembly.LoadFrom(assemblyPath);
            Type type = assembly.GetType(className) ?? assembly.GetTypes().First(t => t.Name == className);
            return new OutlookHost((ADXAddinModule)Activator.CreateInstance(type));
        }

        public IEnumerable<T> Components<T>()
        {
            return Module.GetContainer().Components.OfType<T>();
        }

        public ADXOlFormsManager FormsManager
        {
            get { return Components<ADXOlFormsManager>().FirstOrDefault(); }
        }

        public IEnumerable<ADXRibbonButton> RibbonButtons
        {
            get { return Components<ADXRibbonTab>().SelectMany(t => t.Controls).SelectMany(g => g.Controls); }
        }

        public void ClickRibbonButton(string idOrCaption)
        {
            RibbonButtons.First(b => b.Id == idOrCaption || b.Caption == idOrCaption).RaiseOnClick();
        }

        /// <summary>The explorer pane of the forms-manager item that names this form class, after the panes are brought up to date.</summary>
        public ADXOlForm ShowPane(string formClassName)
        {
            Explorer.Sync();
            return Explorer.Panes.FirstOrDefault(f => f.Visible && f.GetType().Name == formClassName);
        }

        /// <summary>Opens the item's inspector window, or activates the one already open for it.</summary>
        public InspectorWindow OpenInspector(object item, bool modal = false)
        {
            InspectorWindow window = System.Windows.Forms.Application.OpenForms.OfType<InspectorWindow>().FirstOrDefault(w => w.Item == item);
            if (window != null)
                window.Activate();
            else if (modal)
                (window = new InspectorWindow(this, item)).ShowDialog();
            else
                (window = new InspectorWindow(this, item)).Show();
            return window;
        }

        private void OnDisplayRequested(Inspector inspector, bool modal)
        {
            OpenInspector(inspector.CurrentItem, modal);
        }

        private void OnCurrentFolderChanged(MAPIFolder folder)
        {
            Explorer.Sync();
        }

        /// <summary>A new appointment or task in the current folder when it holds that kind, else in the default folder.</summary>
        public InspectorWindow NewItem(string kind)
        {
            MAPIFolder folder = Store.Current.GetDefaultFolder(kind == "task" ? OlDefaultFolders.olFolderTasks : OlDefaultFolders.olFolderCalendar);
            MAPIFolder current = Store.Current.Application.ActiveExplorer().CurrentFolder;
            if (current != null && current.FolderPath.StartsWith(folder.FolderPath))
                folder = current;
            return OpenInspector(Store.Current.CreateItem(folder, kind));
        }

        /// <summary>Closes the inspectors and panes, then raises Quit and AddinBeginShutdown (once).</summary>
        public void Shutdown()
        {
            if (shutDown)
                return;
            shutDown = true;
            foreach (InspectorWindow inspector in System.Windows.Forms.Application.OpenForms.OfType<InspectorWindow>().ToList())
                inspector.Close();
            Explorer.ClosePanes();
            foreach (ADXOutlookAppEvents events in Components<ADXOutlookAppEvents>())
                events.RaiseQuit();
            Module.RaiseAddinBeginShutdown();
            Store.Current.DisplayRequested -= OnDisplayRequested;
            Store.Current.CurrentFolderChanged -= OnCurrentFolderChanged;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            // As Outlook does, an exception from the add-in's forms is shown to the user and the host goes on.
            System.Windows.Forms.Application.ThreadException += (s, e) =>
            {
                Console.Error.WriteLine(e.Exception);
                MessageBox.Show(e.Exception.Message, "Outlook", MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            OutlookHost host = Start(args[0], args[1]);
            System.Windows.Forms.Application.Run(host.Explorer);
        }
    }
}
