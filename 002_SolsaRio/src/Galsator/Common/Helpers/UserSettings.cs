using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Galsator.Common.Helpers
{
    /// <summary>
    /// Per-user settings, kept as JSON in one file in Global.WorkingPath that the add-ins and the
    /// setup share. Values missing from the file keep the defaults below.
    /// </summary>
    public class UserSettings
    {
        private static readonly object sync = new object();
        private static UserSettings local = null;
        private static readonly string settingsLocation = Global.WorkingPath + "UserSettings.json";

        [JsonProperty]
        private string systemName;

        public string Url { get; set; }
        public bool UrlEditable { get; set; } = true;
        public string AccessToken { get; set; }
        public bool IsProxyEnabled { get; set; }
        /// <summary>
        /// Keys host, port, username and password; empty when no proxy is set.
        /// </summary>
        public Dictionary<string, string> proxyParams { get; set; } = new Dictionary<string, string>();
        public bool DocsEnabled { get; set; } = true;
        public bool ApptsEnabled { get; set; } = true;
        public bool TasksEnabled { get; set; } = true;
        public bool IsBrowserEn { get; set; } = true;
        public string LastCalendarSync { get; set; }
        public string LastTaskSync { get; set; }
        public int PageSize { get; set; } = 50;
        public int SortDocColumn { get; set; }
        /// <summary>
        /// A SortOrder value, as ListViewItemComparer reads it.
        /// </summary>
        public int SortDocDirection { get; set; } = (int)SortOrder.Ascending;
        /// <summary>
        /// Document list columns keyed by header text, in display order. Loading overwrites the
        /// saved entries and keeps any default the file lacks.
        /// </summary>
        public Dictionary<string, ColumnHeaderExt> ColumnHeaders { get; set; } = new Dictionary<string, ColumnHeaderExt>
        {
            { "File Name", new ColumnHeaderExt { Text = "File Name", Width = 220 } },
            { "Author", new ColumnHeaderExt { Text = "Author", Width = 100 } },
            { "Category", new ColumnHeaderExt { Text = "Category", Width = 90 } },
            { "Date Created", new ColumnHeaderExt { Text = "Date Created", Width = 110 } },
            { "Date Modified", new ColumnHeaderExt { Text = "Date Modified", Width = 110 } },
            { "File Size", new ColumnHeaderExt { Text = "File Size", Width = 70, TextAlign = HorizontalAlignment.Right } },
            { "File Type", new ColumnHeaderExt { Text = "File Type", Width = 90 } },
            { "CC", new ColumnHeaderExt { Text = "CC", Width = 100 } },
            { "To", new ColumnHeaderExt { Text = "To", Width = 100 } },
            { "Subject", new ColumnHeaderExt { Text = "Subject", Width = 150 } }
        };

        /// <summary>
        /// reload reads the file again into a new instance. An unreadable file is logged and the
        /// defaults are used.
        /// </summary>
        public static UserSettings getInstance(bool reload = false)
        {
            lock (sync)
            {
                if (local == null || reload)
                {
                    UserSettings settings = new UserSettings();
                    try
                    {
                        if (File.Exists(settingsLocation))
                            JsonConvert.PopulateObject(File.ReadAllText(settingsLocation), settings);
                    }
                    catch (Exception e)
                    {
                        Global.HandleError(e);
                    }
                    local = settings;
                }
                return local;
            }
        }

        /// <summary>
        /// Writes every setting; the flag is kept for the callers and changes nothing.
        /// </summary>
        public void save(bool force = true)
        {
            lock (sync)
            {
                Directory.CreateDirectory(Global.WorkingPath);
                File.WriteAllText(settingsLocation, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
        }

        public string GetSystemName()
        {
            return systemName;
        }

        public void SaveSystemName(string systemName)
        {
            this.systemName = systemName;
            save();
        }
    }
}
