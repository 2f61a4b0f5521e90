using Galsator.Common.Rest.Model;
using System.Collections.Generic;
using System;
using Galsator.Common.Rest.Client;
using Galsator.Common.Rest.Exceptions;
namespace Galsator.Common.Rest.Service
{
    /// <summary>
    /// This is a process-wide singleton over OfficeRestClient with an in-memory cache. None of it
    /// is synchronized, so concurrent callers share the same dictionaries and lists.
    /// </summary>
    public class OfficeServiceImpl : IOfficeService
    {
        /// <summary>
        /// This is the MatterAppointments key for appointments that have no matter. It is also used
        /// when GetAppointments is given a null matter.
        /// </summary>
        public const string UNASSIGNED = "unassigned";
        /// <summary>
        /// This stays null until Init is called, and GetInstance returns it as it is.
        /// </summary>
        private static OfficeServiceImpl instance;
        private OfficeRestClient client;
        private DataCache dataCache;
        /// <summary>
        /// The user agent and the handlers are static so that UpdateSettings can build a
        /// replacement client with the same values.
        /// </summary>
        private static String userAgentString;

        /// <summary>
        /// This holds the message of the last AuthenticationFailureException seen by
        /// IsAuthenticated.
        /// </summary>
        private string auth_url = "";
        private static IServiceUnavailableHandler serviceUnavailableHandler;
        private static IAuthenticationFailureHandler authHandler;
        private static IMethodNotAllowedHandler methodNotAllowedHandler;
        private static IForbiddenExceptionHandler forbiddenHandler;
        private static INotFoundHandler notFoundHandler;
        private static IBadRequestExceptionHandler badRequestHandler;

        // private so only this thing can call it (the singleton)
        private OfficeServiceImpl(string token, string url, Dictionary<string, string> proxyParams, string userAgent,
            IServiceUnavailableHandler serviceUnavailable,
            IAuthenticationFailureHandler authFailure,
            IMethodNotAllowedHandler methodFailure,
            IForbiddenExceptionHandler forbiddenFailure,
            INotFoundHandler notFoundFailure,
            IBadRequestExceptionHandler badRequestFailure)
        {
            // The handlers are stored before the client is built, because the client receives
            // these static copies.
            userAgentString = userAgent;
            serviceUnavailableHandler = serviceUnavailable;
            authHandler = authFailure;
            methodNotAllowedHandler = methodFailure;
            forbiddenHandler = forbiddenFailure;
            notFoundHandler = notFoundFailure;
            badRequestHandler = badRequestFailure;
            this.client = new OfficeRestClient(token, url, proxyParams, userAgentString,
                serviceUnavailableHandler,
                authHandler,
                methodNotAllowedHandler,
                forbiddenHandler,
                notFoundHandler,
                badRequestHandler
                );
            this.dataCache = new DataCache();
        }

        public static void Init(string token, string url, Dictionary<string, string> proxyParams, string userAgentString,
            IServiceUnavailableHandler serviceUnavailableHandler,
            IAuthenticationFailureHandler authenticationHandler,
            IMethodNotAllowedHandler methodNotAllowedhandler,
            IForbiddenExceptionHandler forbiddenHandler,
            INotFoundHandler notFoundHandler,
            IBadRequestExceptionHandler badRequestHandler)
        {
            // Each call replaces the instance, which drops the previous client and all cached
            // data. References obtained earlier through GetInstance still point to the old object.
            instance = new OfficeServiceImpl(token, url, proxyParams, userAgentString,
                serviceUnavailableHandler,
                authenticationHandler,
                methodNotAllowedhandler,
                forbiddenHandler,
                notFoundHandler,
                badRequestHandler
                );
        }


        /// <summary>
        /// This returns null if Init has not been called.
        /// </summary>
        public static OfficeServiceImpl GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Test to see if the user is already logged in and needs to create a new token
        /// </summary>
        /// <returns>true if logged in, false if is not logged in</returns>
        public bool IsAuthenticated()
        {
            // This calls the server directly and does not touch the settings cache, so every call
            // makes a round trip.
            Settings settings = null;
            bool toReturn = false;

            try
            {
                settings = client.GetSettings();
            }
            catch (AuthenticationFailureException e)
            {
                // On an authentication failure the exception message is kept in auth_url. Any
                // other exception just reports the user as not authenticated.
                auth_url = e.Message;
                toReturn = false;
            }
            catch (Exception)
            {
                toReturn = false;
            }

            // Success means the call did not throw and returned settings. A null result counts as
            // not authenticated.
            if (settings != null)
            {
                toReturn = true;
            }

            return toReturn;
        }

        /// <summary>
        /// Determines if the client can connect to the service
        /// </summary>
        public bool canConnect()
        {
            // Any exception from the connectivity check is reported as false.
            try
            {
                return client.canConnect();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if the proxy is valid
        /// </summary>
        public bool validProxy()
        {
            // Unlike canConnect, this lets exceptions from the client reach the caller.
            return client.validProxy();
        }

        /// <returns>A list of all the office system settings.</returns>
        public Settings GetSettings()
        {
            // The first call fetches the settings and later calls return the cached copy until
            // ClearSettings or UpdateSettings is called.
            if (this.dataCache.SystemSettings == null)
            {
                this.dataCache.SystemSettings = client.GetSettings();
            }
            return this.dataCache.SystemSettings;
        }

        /// <summary>
        /// updates the system host uri and a new access token. this will also clear the cache. please use carefully
        /// </summary>
        /// <param name="token">Access token</param>
        /// <param name="url">Host uri</param>
        /// <param name="proxyParams">Proxy parameters</param>
        public void UpdateSettings(string token, string url, Dictionary<string, string> proxyParams)
        {
            // This swaps in a new client and a new, empty cache. Everything cached under the old
            // host or token is discarded.
            this.client = new OfficeRestClient(token, url, proxyParams, userAgentString, serviceUnavailableHandler, authHandler, methodNotAllowedHandler, forbiddenHandler, notFoundHandler, badRequestHandler);
            this.dataCache = new DataCache();
        }

        #region Matter
        /// <summary>
        /// Returns a list of matters based on the filters
        /// </summary>
        /// <param name="type">Matter Type</param>
        /// <param name="filter">Filter to pull matters from</param>
        /// <returns>List of the matters filtered from the filter id</returns>
        public List<Matter> GetFilteredMatters(MatterType type, Filter filter, int page, int pageSize)
        {
            // The cache key combines the type id and the page, and the filter id is the inner key.
            // Page size is not part of the key, so a cached page is returned whatever size is
            // asked for later.
            string key = type.Id + "-" + Convert.ToString(page);

            if (!this.dataCache.FilteredMatters.ContainsKey(key))
            {
                this.dataCache.FilteredMatters.Add(key, new Dictionary<string, List<Matter>>());
            }
            // Only a miss on the inner filter id causes a server call. An empty result is cached
            // too, so it is not fetched again.
            if (!this.dataCache.FilteredMatters[key].ContainsKey(filter.Id))
            {
                List<Matter> matters = this.client.GetFilteredMatters(type.Id, filter.Id, page, pageSize);

                // add the batch to the matter cache
                foreach (var matter in matters)
                {
                    // A matter that is already cached keeps its existing object, so fresher data
                    // from this batch does not replace it.
                    if (!this.dataCache.Matters.ContainsKey(matter.Id))
                    {
                        this.dataCache.Matters.Add(matter.Id, matter);
                    }
                }
                this.dataCache.FilteredMatters[key].Add(filter.Id, matters);
            }
            return this.dataCache.FilteredMatters[key][filter.Id];
        }

        /// <summary>
        /// Returns the summary of a matter
        /// </summary>
        /// <param name="matter">Matter to get the summary for</param>
        /// <returns>HTML for the summary</returns>
        public string GetSummary(Matter matter)
        {
            return client.GetMatterSummary(matter.TypeId, matter.Id);
        }

        /// <summary>
        /// Returns a list of the matter types available
        /// </summary>
        /// <returns>List of matter types</returns>
        public List<MatterType> GetMatterTypes()
        {
            // An empty list is taken to mean not loaded. If the server returns no types, every
            // call fetches again.
            if (this.dataCache.MatterTypes.Count == 0)
            {
                this.dataCache.MatterTypes.AddRange(this.client.GetMatterTypes());
            }
            return this.dataCache.MatterTypes;
        }

        /// <summary>
        /// Returns the cached matter type given the Id.
        /// </summary>
        /// <param name="typeId">ID of the matter type</param>
        /// <returns>Matter Type, or null if not found</returns>
        public MatterType GetMatterType(string typeId)
        {
            // This searches only the cached types and never fetches. It returns null until
            // GetMatterTypes has loaded the list.
            return this.dataCache.MatterTypes.Find(x => x.Id.Equals(typeId));
        }

        /// <summary>
        /// Returns a list of matter filters
        /// </summary>
        /// <param name="matterType">Matter Type</param>
        /// <returns>List of matter filters</returns>
        public List<Filter> GetMatterFilters(MatterType matterType)
        {
            // The filters are fetched once per matter type id, and the result is cached even if it
            // is empty.
            if (!this.dataCache.MatterFilters.ContainsKey(matterType.Id))
            {
                this.dataCache.MatterFilters.Add(matterType.Id, this.client.GetMatterFilters(matterType.Id));
            }
            return this.dataCache.MatterFilters[matterType.Id];
        }

        /// <summary>
        /// Returns a single matter via an ID. Helper function for cross referencing with regarding field and share response
        /// </summary>
        /// <param name="matterId">Id of the matter</param>
        /// <returns>A individual matter</returns>
        public Matter GetMatter(string matterId)
        {
            if (!this.dataCache.Matters.ContainsKey(matterId))
            {
                Matter matter = this.client.GetMatter(matterId);
                // A result is cached only if it is non-null and has an id. Otherwise nothing is
                // added, and the indexer below throws KeyNotFoundException.
                if (matter != null && !string.IsNullOrEmpty(matter.Id))
                {
                    this.dataCache.Matters.Add(matterId, matter);
                }
            }
            return this.dataCache.Matters[matterId];
        }

        /// <summary>
        /// Removes the matter from Galsator
        /// </summary>
        /// <param name="matterTypeId">Id of the Matter Type filterId belongs to</param>
        /// <param name="filterId">Filter ID to remove matter from</param>
        /// <param name="matterId">Id of the matter to remove</param>
        public void removeMatter(string matterTypeId, string filterId, string matterId)
        {
            // call the webservice
            this.client.removeMatter(matterTypeId, filterId, matterId);

            // clear it from the cache
            if (this.dataCache.Matters.ContainsKey(matterId))
            {
                // This removes the matter only from the by-id cache. Filtered pages that hold the
                // matter keep it until ClearFilteredMatters or ClearMatters is called.
                this.dataCache.Matters.Remove(matterId);
            }
        }

        public List<Matter> searchMatters(MatterSearch search, int page, int pageSize)
        {
            // Search results bypass the cache and are not added to Matters.
            return this.client.searchMatters(search, page, pageSize);
        }


        /// <summary>
        /// Adds a matter to a filter
        /// </summary>
        /// <param name="matterTypeId">Id of the Matter Type matterFilterId belongs to</param>
        /// <param name="matterFilterId">Filter ID to add matter to</param>
        /// <param name="matterId">Matter Id to add to filter</param>
        public void addMatterToFilter(string matterTypeId, string matterFilterId, ItemIdentifier matterId)
        {
            this.client.addMatterToFilter(matterTypeId, matterFilterId, matterId);
        }

        #endregion

        #region Entity

        /// <summary>
        /// Returns a list of entity filters
        /// </summary>
        public List<Filter> GetEntityFilters()
        {
            return this.client.GetEntityFilters();
        }

        /// <summary>
        /// Returns a list of the entities filtered by the filter id
        /// </summary>
        /// <param name="filter">Filter to pull entities from</param>
        /// <returns>List of the entity filtered from the filter id</returns>
        public List<Entity> GetFilteredEntities(Filter filter, int page, int pageSize)
        {
            // The key is "<filter id>-<page>". For example, filter "3" on page 1 becomes "3-1".
            // Page size is not part of the key.
            string key = filter.Id + "-" + Convert.ToString(page);

            if (!this.dataCache.FilteredEntities.ContainsKey(key))
            {
                List<Entity> entities = this.client.GetFilteredEntities(filter.Id, page, pageSize);

                // add the batch to the entity cache
                foreach (var entity in entities)
                {
                    // An entity that is already cached keeps its existing object.
                    if (!this.dataCache.Entities.ContainsKey(entity.Id))
                    {
                        this.dataCache.Entities.Add(entity.Id, entity);
                    }
                }
                this.dataCache.FilteredEntities.Add(key, entities);
            }
            return this.dataCache.FilteredEntities[key];
        }

        /// <summary>
        /// HACK! Returns a single entity via an ID along with the filters this belongs to
        /// </summary>
        /// <param name="entityId">Id of the entity</param>
        /// <returns>A individual entity</returns>
        public Entity GetEntityFilters(string entityId)
        {
            // This always goes to the server and never reads or writes the entity cache.
            return this.client.GetEntity(entityId);
        }

        /// <summary>
        /// Returns a single entity via an ID
        /// </summary>
        /// <param name="entityId">Id of the entity</param>
        /// <returns>A individual entity</returns>
        public Entity GetEntity(string entityId)
        {
            if (!this.dataCache.Entities.ContainsKey(entityId))
            {
                Entity entity = this.client.GetEntity(entityId);
                // This uses IsNullOrWhiteSpace while GetMatter uses IsNullOrEmpty. Without a
                // usable id nothing is cached, and the indexer below throws KeyNotFoundException.
                if (entity != null && !string.IsNullOrWhiteSpace(entity.Id))
                {
                    this.dataCache.Entities.Add(entityId, entity);
                }
            }
            return this.dataCache.Entities[entityId];
        }

        /// <summary>
        /// Removes the entity from Galsator
        /// </summary>
        /// <param name="filter">Filter to remove entity from</param>
        /// <param name="entityId">Id of the entity to remove</param>
        public void removeEntity(string filter, string entityId)
        {
            // call the webservice
            this.client.removeEntity(filter, entityId);

            // clear it from the cache
            if (this.dataCache.Entities.ContainsKey(entityId))
            {
                // Only the by-id cache is updated. Cached filtered pages still list the entity
                // until they are cleared.
                this.dataCache.Entities.Remove(entityId);
            }
        }

        public List<Entity> searchEntities(EntitySearch search, int page, int pageSize)
        {
            return this.client.searchEntities(search, page, pageSize);
        }


        /// <summary>
        /// Adds an entity to a filter
        /// </summary>
        /// <param name="filterId">Filter ID to add entity to</param>
        /// <param name="entityId">Entity Id to add to filter</param>
        public void addEntityToFilter(string filterId, ItemIdentifier entityId)
        {
            this.client.addEntityToFilter(filterId, entityId);
        }



        #endregion
        #region Document Methods

        /// <summary>
        /// Returns the folders contained with in
        /// </summary>
        /// <param name="folder">Folder in which the child folders reside</param>
        /// <returns>List of child folders</returns>
        public List<FolderObject> GetChildFolders(FolderObject folder)
        {
            return client.GetChildFolders(folder.Id);
        }

        /// <summary>
        /// Creates a folder
        /// </summary>
        /// <param name="newFolder">Folder to create</param>
        /// <returns>Folder Id</returns>
        public string CreateFolder(FolderObject newFolder)
        {
            return client.CreateFolder(newFolder);
        }

        /// <summary>
        /// Returns a folder
        /// </summary>
        /// <param name="folderId">Id of the folder</param>
        /// <returns>The folder</returns>
        public FolderObject GetFolder(string folderId)
        {
            return client.GetFolder(folderId);
        }




        /// <summary>
        /// Gets the defined types for files
        /// </summary>
        public List<FileType> GetFileTypes()
        {
            if (this.dataCache.FileTypes.Count == 0)
            {
                this.dataCache.FileTypes.AddRange(this.client.GetFileTypes());
            }
            return this.dataCache.FileTypes;
        }



        /// <summary>
        /// Gets a list of files within a folder
        /// </summary>
        /// <param name="folder">Folder object in which files reside</param>
        /// <returns>List of file objects</returns>
        public List<FileObject> GetFiles(FolderObject folder)
        {
            return client.GetFiles(folder.Id);
        }

        /// <summary>
        /// Gets a list of files within the folder of a matter
        /// </summary>
        /// <param name="matter">Matter whose folder holds the files</param>
        /// <returns>List of file objects</returns>
        public List<FileObject> GetFiles(Matter matter)
        {
            return client.GetFiles(matter.FolderId);
        }

        /// <summary>
        /// Gets the metadata for a file and optionally the content
        /// </summary>
        /// <param name="fileId">fileid to get</param>
        /// <param name="includeContent">whether to send content or not</param>
        /// <returns>a file object</returns>
        public FileObject GetFile(string fileId, bool includeContent = false)
        {
            return client.GetFile(fileId, includeContent);
        }

        /// <summary>
        /// Updates the metadata of a file
        /// </summary>
        /// <param name="file">File to update</param>
        public void UpdateFile(FileObject file)
        {
            client.UpdateFile(file);
        }

        /// <summary>
        /// Creates a file
        /// </summary>
        /// <param name="file">File to create</param>
        /// <returns>Returns the Id of the file created</returns>
        public string CreateFile(FileObject file)
        {
            // A null identity from the client is returned as an empty string, not as null.
            var identity = client.CreateFile(file);

            if (identity != null)
            {
                return identity.Id;
            }
            return "";
        }

        /// <summary>
        /// Copies a file to a new location.  Returns the new file Id.
        /// </summary>
        /// <param name="toCopy">file to copy</param>
        /// <param name="newFolder">folder to copy to</param>
        /// <returns>the new file id</returns>
        public string CopyFile(FileObject toCopy, FolderObject newFolder)
        {
            // A null response is returned as an empty string, not as null.
            var response = client.CopyFile(toCopy.Id, newFolder.Id);
            if (response != null)
            {
                return response.Id;
            }
            return "";
        }

        /// <summary>
        /// Moves a file to a new location.
        /// </summary>
        /// <param name="toMove">file to move</param>
        /// <param name="newFolder">folder to move to</param>
        public void MoveFile(FileObject toMove, FolderObject newFolder)
        {
            client.MoveFile(toMove.Id, newFolder.Id);
        }

        /// <summary>
        /// Deletes a file
        /// </summary>
        /// <param name="file">File to delete</param>
        public void DeleteFile(FileObject file)
        {
            client.DeleteFile(file.Id);
        }

        /// <summary>
        /// Checks out a file
        /// </summary>
        /// <param name="targetFile">File to check out</param>
        public void CheckOut(FileObject targetFile)
        {
            client.CheckOut(targetFile.Id);
        }

        /// <summary>
        /// Checks in a file
        /// </summary>
        /// <param name="checkIn">Context under which to check in the file</param>
        public void CheckIn(FileCheckIn checkIn)
        {
            // The file id is taken from checkIn.Content, so Content must be set.
            client.CheckIn(checkIn.Content.FileId, checkIn);
        }

        /// <summary>
        /// Undo file check out
        /// </summary>
        /// <param name="fileId">file to undo check out</param>
        public void UndoCheckOut(string fileId)
        {
            client.UndoCheckOut(fileId);
        }

        /// <summary>
        /// Returns the list of checked in versions of a file
        /// </summary>
        public List<FileObject> GetPreviousVersions(FileObject file)
        {
            return client.GetPreviousFileVersions(file.Id);
        }

        /// <summary>
        /// Returns the files the user viewed most recently
        /// </summary>
        public List<FileObject> GetRecentlyViewedFiles()
        {
            return client.GetRecentlyViewedFiles();
        }
        #endregion
        #region Task Methods

        public List<Task> GetTasks(string asOf)
        {
            return client.GetTasks(asOf);
        }

        public List<Task> GetMatterTasks(string matterId)
        {
            // An empty Tasks dictionary, as after ClearTasks, triggers a full load.
            if (dataCache.Tasks.Count == 0)
            {
                initializeTasksCache();
            }

            // A matter with no entry gets a new empty list, not a cached one, so adding to that
            // list changes nothing in the cache.
            if (!dataCache.MatterTasks.ContainsKey(matterId))
            {
                return new List<Task>();
            }

            return dataCache.MatterTasks[matterId];
        }

        public string CreateTask(Task task)
        {
            return client.CreateTask(task);
        }

        public Task GetTask(string id)
        {
            return client.GetTask(id);
        }

        /// <summary>
        /// Clears the matters and the filter objects from the data cache
        /// </summary>
        public void ClearMatters()
        {
            dataCache.ClearMatters();
        }

        /// <summary>
        /// Clears the matters from the data matter
        /// </summary>
        public void ClearFilteredMatters()
        {
            dataCache.ClearFilteredMatters();
        }

        /// <summary>
        /// Clears the filtered entities from the data cache
        /// </summary>
        public void ClearFilteredEntities()
        {
            dataCache.ClearFilteredEntities();
        }

        /// <summary>
        /// Clears the cached settings
        /// </summary>
        public void ClearSettings()
        {
            dataCache.ClearSettings();
        }

        /// <summary>
        /// Clears the tasks from the cache
        /// </summary>
        public void ClearTasks()
        {
            dataCache.ClearTasks();
        }

        /// <summary>
        /// Used to update the Task from the the Tasks view.
        /// </summary>
        public void UpdateTask(Task task)
        {
            client.UpdateTask(task);
        }

        /// <summary>
        /// Deletes a task from the datamodel
        /// </summary>
        public void DeleteTask(Task task)
        {
            client.DeleteTask(task.Id);
        }

        /// <summary>
        /// Returns the task types
        /// </summary>
        /// <returns>List of the task types.</returns>
        public List<TaskType> GetTaskTypes()
        {
            // An empty list is taken to mean not loaded, so a server that returns no types is
            // asked again on every call.
            if (dataCache.TaskTypes.Count == 0)
            {
                initializeTaskTypesCache();
            }

            return dataCache.TaskTypes;
        }

        /// <summary>
        /// Gets a list lookup along with the priorities, status', with caching
        /// </summary>
        /// <returns>Task activites</returns>
        public List<Activity> GetTaskActivities()
        {
            // This loads lazily. An empty server result leaves the list empty and causes a fetch
            // on the next call.
            if (dataCache.TaskActivities.Count == 0)
            {
                initializeTaskActivitiesCache();
            }

            return dataCache.TaskActivities;
        }

        /// <summary>
        /// Returns a task type
        /// </summary>
        /// <param name="typeId">Id of the task type</param>
        public TaskType GetTaskType(string typeId)
        {
            if (dataCache.TaskTypes.Count == 0)
            {
                initializeTaskTypesCache();
            }
            // This returns null when no type has a matching id.
            return dataCache.TaskTypes.Find(x => x.Id.Equals(typeId));
        }

        /// <summary>
        /// Returns a specific task activity
        /// </summary>
        /// <param name="activityId">Id of the task activity</param>
        /// <returns>Specific task activity</returns>
        public Activity GetTaskActivity(string activityId)
        {
            if (dataCache.TaskActivities.Count == 0)
            {
                initializeTaskActivitiesCache();
            }

            return dataCache.TaskActivities.Find(x => x.Id.Equals(activityId));
        }

        #endregion

        /// <summary>
        /// manually remove task types if they are updated on the other side
        /// </summary>
        public void refreshTaskType()
        {
            // This merges by id rather than clearing. Types that no longer exist on the server
            // stay in the list.
            initializeTaskTypesCache();
        }

        #region Appointment methods

        /// <summary>
        /// Creates an appointment object from the DTO.
        /// </summary>
        /// <param name="appointment">The appointment used to create the DTO object.</param>
        /// <returns>The ID of the new appointment object.</returns>
        public string CreateAppointment(Appointment appointment)
        {
            return client.CreateAppointment(appointment);
        }

        /// <summary>
        /// Deletes an existing appointment object from the DTO.
        /// </summary>
        /// <param name="appointment">The appointment used to delete the DTO object.</param>
        /// <returns>Whether the appointment was deleted successfully.</returns>
        public bool DeleteAppointment(Appointment appointment)
        {
            return client.DeleteAppointment(appointment.Id);
        }

        /// <summary>
        /// Updates an appointment according to the DTO.
        /// </summary>
        /// <param name="appointment">The appointment used to update the DTO object.</param>
        public void UpdateAppointment(Appointment appointment)
        {
            client.UpdateAppointment(appointment);
        }

        /// <summary>
        /// Returns a individual appointment object from the DTO
        /// </summary>
        /// <param name="appointmentId">The appointment ID to get full appointment info.</param>
        public Appointment GetAppointment(string appointmentId)
        {
            return client.GetAppointment(appointmentId);
        }

        /// <summary>
        /// Returns a universal list of appointments for the user.
        /// </summary>
        /// <param name="start">The start date to gather appointments.</param>
        /// <returns>A list of appointments.</returns>
        public List<Appointment> GetAppointments(string start = null)
        {
            return client.GetAppointments(start);
        }

        /// <summary>
        /// Returns a dictionary of appointments stored in the data model that are mapped by matter.
        /// </summary>
        /// <returns>Returns a dictionary of List<Appointment> by matter ID.</returns>
        public Dictionary<string, List<Appointment>> GetMatterMappedAppointments()
        {
            // Loading is triggered when Appointments is empty, as after ClearAppointments.
            if (dataCache.Appointments.Count == 0)
            {
                initializeAppointmentCache();
            }

            return dataCache.MatterAppointments;
        }

        /// <summary>
        /// Returns a list of appointments stored in the data model. If matter is null, returns list of unassigned appointments.
        /// </summary>
        /// <param name="matter">Matter object.</param>
        /// <returns>A list of appointment objects matching the given matter type.</returns>
        public List<Appointment> GetAppointments(Matter matter = null)
        {
            // A null matter maps to the "unassigned" key.
            string matterId = (matter == null) ? UNASSIGNED : matter.Id;

            if (dataCache.Appointments.Count == 0)
            {
                initializeAppointmentCache();
            }

            if (!dataCache.MatterAppointments.ContainsKey(matterId))
            {
                // A matter with no entry gets a new list each time. Changes to that list are not
                // stored.
                return new List<Appointment>();
            }

            return dataCache.MatterAppointments[matterId];
        }

        /// <summary>
        /// Given a particular matter, gets all appointments associated with that matter.
        /// </summary>
        /// <param name="matter">A matter to get associated matter appointments for.</param>
        public List<Appointment> GetMatterAppointments(Matter matter)
        {
            return GetAppointments(matter);
        }

        /// <summary>
        /// Returns the appointment types
        /// </summary>
        /// <returns>List of the appointment types.</returns>
        public List<AppointmentType> GetAppointmentTypes()
        {
            if (dataCache.AppointmentTypes.Count == 0)
            {
                initializeAppointmentTypesCache();
            }

            return dataCache.AppointmentTypes;
        }

        /// <summary>
        /// Returns an appointment type.
        /// </summary>
        /// <param name="typeId">Id of the appointment type</param>
        public AppointmentType GetAppointmentType(string typeId)
        {
            if (dataCache.AppointmentTypes.Count == 0)
            {
                initializeAppointmentTypesCache();
            }
            // This returns null when no type has a matching id.
            return dataCache.AppointmentTypes.Find(x => x.Id.Equals(typeId));
        }

        /// <summary>
        /// Clears the appointments from the cache.
        /// </summary>
        public void ClearAppointments()
        {
            dataCache.ClearAppointments();
        }

        #endregion

        /// <summary>
        /// manually refresh appointment types if they are updated on the other side
        /// </summary>
        public void refreshAppointmentsTypes()
        {
            // This merges by id. Types the server has dropped stay cached.
            initializeAppointmentTypesCache();
        }

        #region Events
        public List<string> GetDeletedEvents(string eventType, string idList)
        {
            return client.GetDeletedEvents(eventType, idList);
        }
        #endregion

        #region Invoice
        /// <summary>
        /// Returns a list of invoice filters
        /// </summary>
        /// <returns>List of invoice filters</returns>
        public List<Filter> GetInvoiceFilters()
        {
            if (this.dataCache.InvoiceFilters.Count == 0)
            {
                List<Filter> filters = this.client.GetInvoiceFilters();
                // The filters are cached only when the server returns some. An empty response is
                // fetched again on the next call.
                if(filters.Count > 0) this.dataCache.InvoiceFilters.AddRange(filters);
            }
            return this.dataCache.InvoiceFilters;
        }

        /// <summary>
        /// Returns a list of invoices based on the filters
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <returns>List of the invoices filtered from the filter id</returns>
        public List<Invoice> GetFilteredInvoices(Filter filter, int page, int pageSize)
        {
            // The key is "<filter id>-<page>". For example, filter "5" on page 3 becomes "5-3".
            // Page size is not part of the key.
            string key = filter.Id + "-" + Convert.ToString(page);

            if (!this.dataCache.FilteredInvoices.ContainsKey(key))
            {
                List<Invoice> invoices = this.client.GetFilteredInvoices(filter.Id, page, pageSize);

                // add the batch to the invoice cache
                foreach (var invoice in invoices)
                {
                    // This is a linear Contains on a list, so each batch costs O(n·m) against the
                    // invoices already cached.
                    if (!this.dataCache.Invoices.Contains(invoice))
                    {
                        this.dataCache.Invoices.Add(invoice);
                    }
                }
                this.dataCache.FilteredInvoices.Add(key, invoices);
            }
            return this.dataCache.FilteredInvoices[key];
        }

        /// <summary>
        /// Approves an invoice
        /// </summary>
        /// <param name="invoice">Invoice</param>
        public void ApproveInvoice(Invoice invoice)
        {
            this.client.ApproveInvoice(invoice.Id);
        }

        /// <summary>
        /// Rejects an invoice
        /// </summary>
        /// <param name="invoice">Invoice</param>
        /// <param name="comments">Rejection comments with which the invoice has been rejected</param>
        public void RejectInvoice(Invoice invoice, RejectionComments comments)
        {
            this.client.RejectInvoice(invoice.Id, comments);
        }

        /// <summary>
        /// Puts an invoice on hold
        /// </summary>
        /// <param name="invoice">Invoice</param>
        public void OnHoldInvoice(Invoice invoice)
        {
            this.client.OnHoldInvoice(invoice.Id);
        }

        /// <summary>
        /// Returns a invoice summary
        /// </summary>
        /// <param name="invoice">Invoice</param>
        /// <returns>Invoice summary</returns>
        public string GetInvoiceSummary(Invoice invoice)
        {
            return client.GetInvoiceSummary(invoice.Id);
        }

        /// <summary>
        /// Returns the search of invoice
        /// </summary>
        /// <param name="searchText">text to search</param>
        /// <returns>List of the invoices searched by text</returns>
        public List<Invoice> searchInvoices(string searchText)
        {
            // This works on the cached list itself, so invoices added below stay cached until
            // ClearInvoices is called.
            List<Invoice> appInvoices = this.dataCache.searchedInvoices;
            List<Invoice> retInvoice = new List<Invoice>();
            if (appInvoices.Count <= 0)
            {
                // The first search loads page 1 of every invoice filter, up to 5000 invoices each,
                // straight from the client. It bypasses the InvoiceFilters and FilteredInvoices
                // caches, and an invoice that appears under several filters is added once.
                List<Filter> filters = this.client.GetInvoiceFilters();
                foreach (Filter filter in filters)
                {
                    foreach (Invoice invoice in this.client.GetFilteredInvoices(filter.Id, 1, 5000))
                        if (!appInvoices.Contains(invoice))
                            appInvoices.Add(invoice);
                }
            }
            foreach (Invoice invoice in appInvoices)
            {
                // The match is a case-insensitive substring test on Name or MatterName. Both must
                // be non-null, or IndexOf throws.
                if (invoice.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        invoice.MatterName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    retInvoice.Add(invoice);
                }
                // The check runs after the add, so up to 26 matches are returned. With a limit of
                // 25, the 26th match is added before the loop stops.
                if (retInvoice.Count > 25)
                    break;
            }
            return retInvoice;
        }

        /// <summary>
        /// Clears the invoices and the filters from the data cache
        /// </summary>
        public void ClearInvoices()
        {
            dataCache.ClearInvoices();
        }
        #endregion

        /// <summary>
        /// Clears the entities and the filter from the data cache
        /// </summary>
        public void ClearEntities()
        {
            this.dataCache.ClearEntities();
        }

        #region Initialize Caches

        private void initializeAppointmentCache(string start = null)
        {
            // A null start is passed on unchanged to the client.
            List<Appointment> appointments = client.GetAppointments(start);

            foreach (Appointment appointment in appointments)
            {
                // Dictionary.Add throws ArgumentException if the response holds a duplicate id or
                // one that is already cached. This method is only reached when the dictionary is
                // empty.
                dataCache.Appointments.Add(appointment.Id, appointment);
                string matterId = appointment.MatterId ?? UNASSIGNED;
                if (!dataCache.MatterAppointments.ContainsKey(matterId)) dataCache.MatterAppointments.Add(matterId, new List<Appointment>());
                dataCache.MatterAppointments[matterId].Add(appointment);
            }
        }

        private void initializeAppointmentTypesCache()
        {
            List<AppointmentType> items = client.GetAppointmentTypes();

            // An empty response leaves the existing types in place.
            if (items.Count > 0)
            {
                foreach (AppointmentType item in items)
                {
                    // clear the current type if it exists
                    dataCache.AppointmentTypes.RemoveAll(x => x.Id.Equals(item.Id));
                }
                dataCache.AppointmentTypes.AddRange(items);
            }
        }

        private void initializeTasksCache(string asOf = null)
        {
            List<Task> tasks = client.GetTasks(asOf);

            foreach (Task task in tasks)
            {
                // Add throws on a duplicate task id. Callers only run this when Tasks is empty.
                dataCache.Tasks.Add(task.Id, task);
                string matterId = task.MatterId ?? UNASSIGNED;
                if (!dataCache.MatterTasks.ContainsKey(matterId)) dataCache.MatterTasks.Add(matterId, new List<Task>());
                dataCache.MatterTasks[matterId].Add(task);
            }
        }


        private void initializeTaskTypesCache()
        {
            List<TaskType> items = client.GetTaskTypes();

            if (items.Count > 0)
            {
                foreach (TaskType item in items)
                {
                    // clear the current type if it exists
                    dataCache.TaskTypes.RemoveAll(x => x.Id.Equals(item.Id));
                }
                dataCache.TaskTypes.AddRange(items);
            }
        }
        private void initializeTaskActivitiesCache()
        {
            List<Activity> activities = client.GetTaskActivities();

            // Unlike the type caches there is no merge by id here. Calling this while the list is
            // populated would add duplicates, so callers only do so when it is empty.
            if (activities.Count > 0)
            {
                dataCache.TaskActivities.AddRange(activities);
            }

        }
        #endregion
    }
}
