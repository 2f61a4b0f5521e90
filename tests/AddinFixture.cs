using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Galsator.Common.Helpers;
using Newtonsoft.Json.Linq;
using OfficeStandIns;
using SolsaRio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The add-in as Outlook runs it: AddinModule in the host stand-in over the Office stand-ins, on a UI
    /// thread of its own, against the back-office stand-in, with its settings under a temporary folder.
    /// One per test run, because the store, the REST service and the add-in module are process-wide.
    /// </summary>
    public class AddinFixture : IDisposable
    {
        public readonly RestServerFixture Rest = new RestServerFixture();
        public readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "addin-tests-" + Guid.NewGuid().ToString("N"));
        public OutlookHost Host { get; private set; }
        public AddinModule Module => (AddinModule)Host.Module;
        private readonly Thread ui;
        private string serverToken;

        public AddinFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            WriteSettings();
            var ready = new ManualResetEventSlim();
            ui = new Thread(() =>
            {
                Host = new OutlookHost(new AddinModule());
                Host.Explorer.Show();
                ready.Set();
                Application.Run(Host.Explorer);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(ready.Wait(60000), "the add-in did not start");
        }

        /// <summary>
        /// Kept out of the constructor: Mono runs Global's static initialiser when it compiles a method
        /// that reads it, and WorkingPath must be taken after XDG_CONFIG_HOME is set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteSettings()
        {
            Directory.CreateDirectory(Global.WorkingPath);
            var settings = UserSettings.getInstance(true);
            settings.Url = Rest.Url;
            settings.AccessToken = Rest.SignIn();
            // A short page, so the seed's filters of three matters or entities page (job D8).
            settings.PageSize = 2;
            settings.save(true);
        }

        /// <summary>Runs on the UI thread and returns its result.</summary>
        public T Ui<T>(Func<T> call)
        {
            return (T)Host.Explorer.Invoke(call);
        }

        public void Ui(Action call)
        {
            Host.Explorer.Invoke(call);
        }

        /// <summary>Waits on the UI thread's queue until the condition holds, failing after the time limit.</summary>
        public void WaitUntil(Func<bool> condition, string what, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!Ui(condition))
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }

        /// <summary>Starts an action on the UI thread that opens a modal form, and returns the form once it shows.</summary>
        public T Opens<T>(Action open, int seconds = 30) where T : Form
        {
            Host.Explorer.BeginInvoke(open);
            T form = null;
            WaitUntil(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null, typeof(T).Name, seconds);
            return form;
        }

        /// <summary>Clicks the button with this text on a form, on the UI thread.</summary>
        public void Click(Form form, string text)
        {
            Ui(() => Controls(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick());
        }

        /// <summary>Starts an action on the UI thread without waiting for it (it may open a modal form).</summary>
        public void Begin(Action action)
        {
            Host.Explorer.BeginInvoke(action);
        }

        /// <summary>Waits for a message box, answers it with this button and returns its text.</summary>
        public string Answer(string button = "OK", int seconds = 30)
        {
            Form box = null;
            WaitUntil(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm")) != null, "a message box", seconds);
            var text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            Click(box, button);
            return text;
        }

        /// <summary>A call to the back-office stand-in under a token of its own, as another client sees the data.</summary>
        public JToken Server(string method, string path, JObject body = null)
        {
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.Authorization] = "Bearer " + (serverToken ?? (serverToken = Rest.SignIn()));
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                var url = Rest.Url + "/" + path;
                return JToken.Parse(method == "GET" ? web.DownloadString(url) : web.UploadString(url, method, body?.ToString() ?? ""));
            }
        }

        /// <summary>The documents pane, shown (its tab selected).</summary>
        public frmProjects Projects()
        {
            return Ui(() => (frmProjects)Host.Explorer.ShowPane("frmProjects"));
        }

        /// <summary>
        /// Expands the tree nodes with these texts one below the other, as the user opens them (an open node is
        /// closed first, so it reloads), and returns the last; the document list then shows its documents.
        /// </summary>
        public TreeNode Expand(params string[] texts)
        {
            return Expand(Projects().tvProject, texts);
        }

        /// <summary>The same in another pane's tree.</summary>
        public TreeNode Expand(TreeView tree, params string[] texts)
        {
            return Ui(() =>
            {
                TreeNodeCollection nodes = tree.Nodes;
                TreeNode node = null;
                foreach (string text in texts)
                {
                    node = nodes.Cast<TreeNode>().First(n => n.Text == text);
                    node.Collapse();
                    node.Expand();
                    nodes = node.Nodes;
                }
                return node;
            });
        }

        /// <summary>A sub-folder of a default folder, or null.</summary>
        public static Microsoft.Office.Interop.Outlook.MAPIFolder Folder(Microsoft.Office.Interop.Outlook.OlDefaultFolders parent, string name)
        {
            return Store.Current.GetDefaultFolder(parent).Folders.Cast<Microsoft.Office.Interop.Outlook.MAPIFolder>().FirstOrDefault(f => f.Name == name);
        }

        /// <summary>Calls a control's protected On... method, as the control does when the event happens.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        public static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        public void Dispose()
        {
            try
            {
                // A dialog a failed test left open would keep the UI thread, and the run, from ending.
                for (var i = 0; i < 10; i++)
                {
                    var open = Ui(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal));
                    if (open == null)
                        break;
                    Ui(() => open.Close());
                }
                Ui(() => Host.Explorer.Close());
                ui.Join(30000);
            }
            finally
            {
                Rest.Dispose();
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            }
        }
    }

    [CollectionDefinition("Addin")]
    public class AddinCollection : ICollectionFixture<AddinFixture>
    {
    }
}
