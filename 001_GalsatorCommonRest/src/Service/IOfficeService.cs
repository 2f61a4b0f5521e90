/*
 * Contract covering invoices, files and folders, appointments, tasks, matters, entities, their
 * filters and settings. Listing and search methods for entities, invoices and matters page their
 * results with page and pageSize arguments. Several getters take optional arguments that default
 * to null or false, so callers can leave them out. The Clear methods take no arguments and return
 * nothing. IsAuthenticated, canConnect and validProxy report status as booleans.
 */
using System;
using Galsator.Common.Rest.Exceptions;
using Galsator.Common.Rest.Model;
using System.Collections.Generic;

namespace Galsator.Common.Rest.Service
{
    public interface IOfficeService
    {
        void OnHoldInvoice(Invoice invoice);
        void ApproveInvoice(Invoice invoice);
        void CheckIn(FileCheckIn checkIn);
        void CheckOut(FileObject targetFile);
        void UndoCheckOut(String fileId);
        void ClearAppointments();
        void ClearMatters();
        void ClearFilteredMatters();
        void ClearSettings();
        void ClearTasks();
        void ClearEntities();
        void ClearFilteredEntities();
        void ClearInvoices();
        String CopyFile(FileObject toCopy, FolderObject newFolder);
        String CreateAppointment(Appointment appointment);
        String CreateFile(FileObject file);
        String CreateFolder(FolderObject newFolder);
        String CreateTask(Task task);
        Model.Settings GetSettings();
        /// <summary>
        /// Takes the token, URL and proxy parameter map as separate arguments rather than the
        /// Settings object that GetSettings returns.
        /// </summary>
        void UpdateSettings(String token, String url, Dictionary<string, string> proxyParams);
        void DeleteFile(FileObject file);
        void DeleteTask(Task task);
        Appointment GetAppointment(String appointmentId);
        /// <summary>
        /// start defaults to null when the caller leaves it out.
        /// </summary>
        List<Appointment> GetAppointments(String start = null);
        AppointmentType GetAppointmentType(String typeId);
        List<AppointmentType> GetAppointmentTypes();
        List<FolderObject> GetChildFolders(FolderObject folder);
        Entity GetEntity(String entityId);
        List<Filter> GetEntityFilters();
        /// <summary>
        /// Here the filter and entity are plain strings, while GetFilteredEntities takes a Filter
        /// object.
        /// </summary>
        void removeEntity(String filter, String entityId);
        /// <summary>
        /// includeContent defaults to false, so a caller who wants the file content must pass true.
        /// </summary>
        FileObject GetFile(String fileId, bool includeContent = false);
        /// <summary>
        /// Overloaded to list files either by folder or by matter.
        /// </summary>
        List<FileObject> GetFiles(FolderObject folder);
        List<FileObject> GetFiles(Matter matter);
        List<FileType> GetFileTypes();
        List<Entity> GetFilteredEntities(Filter filter, int page, int pageSize);
        List<Invoice> GetFilteredInvoices(Filter invoiceFilter, int page, int pageSize);
        List<Matter> GetFilteredMatters(MatterType type, Filter filter, int page, int pageSize);
        /// <summary>
        /// Matter type, filter and matter are all plain strings here, unlike GetFilteredMatters,
        /// which takes MatterType and Filter objects.
        /// </summary>
        void removeMatter(String type, String filter, String matterId);
        FolderObject GetFolder(String folderId);
        List<Filter> GetInvoiceFilters();
        String GetInvoiceSummary(Invoice invoice);
        Matter GetMatter(String matterId);
        /// <summary>
        /// matter defaults to null when the caller leaves it out.
        /// </summary>
        List<Appointment> GetMatterAppointments(Matter matter = null);
        List<Filter> GetMatterFilters(MatterType matterType);
        Dictionary<String, List<Appointment>> GetMatterMappedAppointments();
        List<Task> GetMatterTasks(String matterId);
        MatterType GetMatterType(String typeId);
        List<MatterType> GetMatterTypes();
        List<FileObject> GetPreviousVersions(FileObject file);
        string GetSummary(Matter matter);
        Task GetTask(String id);
        List<Activity> GetTaskActivities();
        Activity GetTaskActivity(String activityId);
        /// <summary>
        /// asOf defaults to null when the caller leaves it out.
        /// </summary>
        List<Task> GetTasks(String asOf = null);
        TaskType GetTaskType(String typeId);
        List<TaskType> GetTaskTypes();
        void MoveFile(FileObject toMove, FolderObject newFolder);
        void RejectInvoice(Invoice invoice, RejectionComments comment);
        void UpdateAppointment(Appointment appointment);
        /// <summary>
        /// Returns a Boolean, while DeleteFile and DeleteTask return nothing.
        /// </summary>
        Boolean DeleteAppointment(Appointment appointment);
        void UpdateFile(FileObject file);
        void UpdateTask(Task task);
        bool IsAuthenticated();
        List<FileObject> GetRecentlyViewedFiles();
        List<Entity> searchEntities(EntitySearch search, int page, int pageSize);
        List<Invoice> searchInvoices(string searchText);
        Boolean canConnect();
        Boolean validProxy();
        List<Matter> searchMatters(MatterSearch search, int page, int pageSize);
        /// <summary>
        /// The item is passed as an ItemIdentifier, while the remove methods above take string ids.
        /// </summary>
        void addMatterToFilter(string matterTypeId, String matterFilterId, ItemIdentifier matterId);
        void addEntityToFilter(String filterId, ItemIdentifier entityId);
        /// <summary>
        /// The ids arrive as one idList string, not a collection, and the result is a list of
        /// strings.
        /// </summary>
        List<string> GetDeletedEvents(string eventType, string idList);
    }
}
