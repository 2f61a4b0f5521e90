/*
 * Holds in-memory copies of data fetched from the REST client, grouped by kind, each created empty
 * by the constructor and emptied by a Clear method for its group. The service treats an empty
 * collection or a missing key as a miss and fetches on demand, so clearing a group makes the next
 * read reload it. The Clear methods empty the existing instances rather than replacing them, so
 * lists handed out earlier become empty too.
 */
using System.Collections.Generic;
using Galsator.Common.Rest.Model;
namespace Galsator.Common.Rest.Service
{
    /// <summary>
    /// Contains cached call backs
    /// </summary>
    internal class DataCache
    {
        public Dictionary<string, List<Filter>> MatterFilters { get; private set; }
        public List<MatterType> MatterTypes { get; private set; }
        /// <summary>
        /// The outer key joins the matter type id and the page with a hyphen (type "7", page 2
        /// gives "7-2"). The inner key is the filter id, so one type and page can hold results for
        /// several filters.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<Matter>>> FilteredMatters { get; private set; }
        public Dictionary<string, Matter> Matters { get; private set; }
        /// <summary>
        /// Keyed by filter id and page, for example "5-1". Each fetched entity is also added to
        /// Entities unless its id is already there.
        /// </summary>
        public Dictionary<string, List<Entity>> FilteredEntities { get; private set; }
        public Dictionary<string, Entity> Entities { get; private set; }
        public List<AppointmentType> AppointmentTypes { get; private set; }
        public Dictionary<string, Appointment> Appointments { get; private set; }
        public Dictionary<string, List<Appointment>> MatterAppointments { get; private set; }
        public List<TaskType> TaskTypes { get; private set; }
        public List<Activity> TaskActivities { get; private set; }
        public Dictionary<string, Task> Tasks { get; private set; }
        public Dictionary<string, List<Task>> MatterTasks { get; private set; }
        public List<FileType> FileTypes { get; private set; }
        /// <summary>
        /// Null means not loaded, and GetSettings fetches on the next read.
        /// </summary>
        public Settings SystemSettings { get; set; }
        public Dictionary<string, FileContent> FileContent { get; private set; }
        public List<Filter> InvoiceFilters { get; private set; }
        public Dictionary<string, List<Invoice>> FilteredInvoices { get; private set; }
        /// <summary>
        /// Filled on the first invoice search with page 1 of every invoice filter. It is reused
        /// until ClearInvoices empties it.
        /// </summary>
        public List<Invoice> searchedInvoices{ get; private set; }
        public List<Invoice> Invoices { get; private set; }


        /// <summary>
        /// SystemSettings stays null, so the first GetSettings call fetches it.
        /// </summary>
        internal DataCache()
        {
            MatterFilters = new Dictionary<string, List<Filter>>();
            MatterTypes = new List<MatterType>();
            FilteredMatters = new Dictionary<string, Dictionary<string, List<Matter>>>();
            Matters = new Dictionary<string, Matter>();
            AppointmentTypes = new List<AppointmentType>();
            Appointments = new Dictionary<string, Appointment>();
            MatterAppointments = new Dictionary<string, List<Appointment>>();
            TaskTypes = new List<TaskType>();
            TaskActivities = new List<Activity>();
            Tasks = new Dictionary<string, Task>();
            MatterTasks = new Dictionary<string, List<Task>>();
            FileTypes = new List<FileType>();
            FileContent = new Dictionary<string, FileContent>();
            InvoiceFilters = new List<Filter>();
            FilteredInvoices = new Dictionary<string, List<Invoice>>();
            searchedInvoices = new List<Invoice>();
            Invoices = new List<Invoice>();
            FilteredEntities = new Dictionary<string, List<Entity>>();
            Entities = new Dictionary<string, Entity>();
        }

        /// <summary>
        /// Removes the filter and matter information from cache.
        /// </summary>
        internal void ClearMatters()
        {
            // MatterTypes is emptied as well, so GetMatterType returns null until GetMatterTypes
            // reloads it.
            MatterFilters.Clear();
            MatterTypes.Clear();
            Matters.Clear();
            FilteredMatters.Clear();
        }

        /// <summary>
        /// Clears the filtered matters.
        /// </summary>
        internal void ClearFilteredMatters()
        {
            // Matters is kept, so GetMatter still answers from the cache for matters loaded
            // through earlier pages.
            FilteredMatters.Clear();
        }

        /// <summary>
        /// Clears the filtered entities.
        /// </summary>
        internal void ClearFilteredEntities()
        {
            FilteredEntities.Clear();
        }

        /// <summary>
        /// clears the cached system settings
        /// </summary>
        internal void ClearSettings()
        {
            SystemSettings = null;
        }

        /// <summary>
        /// Removes all the appointments from the cache
        /// </summary>
        internal void ClearAppointments()
        {
            // The service reloads only when Appointments is empty. MatterAppointments must be
            // cleared with it, or the reload would append every appointment a second time to its
            // matter list.
            Appointments.Clear();
            AppointmentTypes.Clear();
            MatterAppointments.Clear();
        }

        /// <summary>
        /// Removes all the tasks from cache
        /// </summary>
        internal void ClearTasks()
        {
            // As with appointments, the reload is keyed on Tasks being empty, so MatterTasks must
            // be emptied with it to avoid duplicate entries.
            Tasks.Clear();
            TaskActivities.Clear();
            TaskTypes.Clear();
            MatterTasks.Clear();
        }

        /// <summary>
        /// Removes all the invoices from cache
        /// </summary>
        internal void ClearInvoices()
        {
            // InvoiceFilters is kept, so the filter list survives while pages and the search set
            // reload.
            FilteredInvoices.Clear();
            Invoices.Clear();
            searchedInvoices.Clear();
        }

        /// <summary>
        /// Removes all the Entities from the cache
        /// </summary>
        internal void ClearEntities()
        {
            // GetEntity fetches each entity from the client again after this.
            FilteredEntities.Clear();
            Entities.Clear();
        }
    }
}
