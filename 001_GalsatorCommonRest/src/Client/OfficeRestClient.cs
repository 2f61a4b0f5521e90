/*
 * Wraps an HTTP API of matters, entities, folders, files, appointments, tasks and invoices behind
 * typed methods, each of which builds an endpoint path plus optional query parameters or a
 * serialized body and calls a CallAPI overload. The overloads funnel into one core CallAPI. It
 * sends the request through ApiClient, notifies the injected handler for an error status before
 * throwing a typed exception, and converts a success body to the requested type, with a separate
 * path that decodes a FileObject's base64 content on its own. Each API method catches any
 * exception, logs it with the ERROR_MESSAGE template and returns a fallback (null, an empty list,
 * "", false or nothing), so the handlers and the log are where failures surface. canConnect can
 * probe the configured proxy with a direct HttpWebRequest first, recording the outcome in
 * isValidProxy, which validProxy reports.
 */
using log4net;
using Galsator.Common.Rest.Exceptions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;
using Galsator.Common.Rest.Model;
using Newtonsoft.Json;
using System.Text;
using System.Web;
using Galsator.Common.Rest.Service;


namespace Galsator.Common.Rest.Client
{
    /// <summary>
    /// Besides the ApiClient and the handlers, the only mutable state is the isValidProxy flag,
    /// written by canConnect, proxyResponse and the 407 case of the core CallAPI.
    /// </summary>
    internal class OfficeRestClient
    {
        
        /// <summary>
        /// One logger shared by all instances; API methods log failures at Error level, while
        /// CallAPI and proxyResponse log status codes at Debug level.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(OfficeRestClient));
        /// <summary>
        /// Created once in the constructor and used for every request, for serializing request
        /// bodies through Serialize and for deserializing responses; its RestClient.Proxy decides
        /// whether canConnect probes the proxy first.
        /// </summary>
        private ApiClient client;
        /// <summary>
        /// Each handler is called by the core CallAPI just before it throws for its status (503,
        /// 401 and 407, 405, 403, 404, 400). With silent set they receive the no-argument overload,
        /// otherwise the extracted server message. They are used without null checks, so each must
        /// be non-null whenever its status can occur.
        /// </summary>
        private IServiceUnavailableHandler serviceUnavailableHandler;
        private IAuthenticationFailureHandler authHandler;
        private IMethodNotAllowedHandler methodNotAllowedHandler;
        private IForbiddenExceptionHandler forbiddenHandler;
        private INotFoundHandler notFoundHandler;
        private IBadRequestExceptionHandler badRequestHandler;
        /// <summary>
        /// Starts false. canConnect sets it true after a proxy probe that returns normally,
        /// proxyResponse sets it true for some failure outcomes, and the core CallAPI sets it false
        /// on a 407 when not silent.
        /// </summary>
        private bool isValidProxy;
        /// <summary>
        /// {action} is replaced with string.Replace on each use and the exception message appended;
        /// GetSettings, for example, logs "Error raised when Getting Settings, details: " followed
        /// by ex.Message.
        /// </summary>
        private string ERROR_MESSAGE = "Error raised when {action}, details: ";
        /// <summary>
        /// The only eventType values GetDeletedEvents accepts; the comparison is exact and
        /// case-sensitive.
        /// </summary>
        public static readonly string APPOINTMENTTYPE = "Appointment";
        public static readonly string TASKTYPE = "Task";

        /// <summary>
        /// Token, URL, proxy parameters and user agent go only to the ApiClient, whose constructor
        /// takes them in the order token, user agent, url, proxy; the handlers are stored as given.
        /// </summary>
        public OfficeRestClient(String token, String url, Dictionary<string,string> proxyParams, String userAgentString, IServiceUnavailableHandler serviceUnavailableHandler, IAuthenticationFailureHandler authHandler, IMethodNotAllowedHandler methodNotAllowedHandler, IForbiddenExceptionHandler forbiddenExceptionHandler, INotFoundHandler notFoundHandler, IBadRequestExceptionHandler badRequestHandler )
        {
            client = new ApiClient(token, userAgentString, url, proxyParams);
            this.serviceUnavailableHandler = serviceUnavailableHandler;
            this.authHandler = authHandler;
            this.methodNotAllowedHandler = methodNotAllowedHandler;
            this.forbiddenHandler = forbiddenExceptionHandler;
            this.notFoundHandler = notFoundHandler;
            this.badRequestHandler = badRequestHandler;
        }

        /// <summary>
        /// Returns the deserialized settings, or null after logging any failure, including the
        /// error statuses that CallAPI turns into exceptions.
        /// </summary>
        public Settings GetSettings()
        {
            try
            {
               return CallAPI<Settings>("/settings", Method.GET);
                
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Settings") + ex.Message,ex);
            }
            return null;
        }

        /// <summary>
        /// Like the other list getters, failure is logged and turned into an empty list, so a
        /// caller cannot tell an error from a genuinely empty result.
        /// </summary>
        public List<MatterType> GetMatterTypes()
        {
            try
            {
                return CallAPI<List<MatterType>>("/matters/types", Method.GET);
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Retrieving Matter types list ") + ex.Message,ex);
            }
            return new List<MatterType>();
        }

        public string GetMatterSummary(string matterTypeId, string matterId)
        {
            try
            {
                // The string in second position selects the (endPoint, accepts, method) overload,
                // so "text/html" becomes the Accept header rather than a body, and typed
                // exceptions come back rewrapped as plain ones.
                return CallAPI<string>("/matters/" + matterId +"/summary", "text/html", Method.GET);
                
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Retrieving Matter Summary") + ex.Message,ex);
            }
            return "";
        }

        public List<Filter> GetMatterFilters(string matterTypeId)
        {
            try
            {
                // The path is built with a trailing slash and the id is concatenated as it is,
                // without the blank check used by GetMatter.
                return CallAPI<List<Filter>>("/matters/" + matterTypeId + "/filters/", Method.GET);
                
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "getting Matter filters") + ex.Message,ex);
            }
            return new List<Filter>();
        }

        public List<Matter> GetFilteredMatters(string matterTypeId, string filterId, int page, int pageSize)
        {
            // Paging goes in the query as decimal strings, e.g. page 2 and pageSize 50 become
            // page="2" and pageSize="50"; their range is left to the server.
            var parameters = new Dictionary<string,string>();
            parameters.Add("page", page.ToString());
            parameters.Add("pageSize", pageSize.ToString());
            try
            {
                return CallAPI<List<Matter>>("/matters/" + matterTypeId + "/filters/" + filterId, Method.GET, parameters);


            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", " getting filtered matters ") + ex.Message,ex);
            }
            return new List<Matter>();
        }

        public Matter GetMatter(string matterId)
        {
            // Null, empty or whitespace ids are rejected before any request is made; the method
            // then logs and returns null, just as it does after a failed call.
            if (!string.IsNullOrWhiteSpace(matterId))
            {
                try
                {
                    return CallAPI<Matter>("/matters/" + matterId, Method.GET);
                    

                }
                catch (Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", " Getting Matter") + ex.Message, ex);
                }
            }
            else  log.Error("Matter Id was null, empty, or consists only of white-space characters");
            return null;
        }

        public void removeMatter(string matterTypeId,string filterId,string matterId)
        {
            try
            {
                // A bodiless POST; asking for RestResponse makes CallAPI return the raw response
                // without deserializing, and the result is discarded.
                CallAPI<RestResponse>("/matters/" + matterTypeId + "/filters/" + filterId + "/purge/" + matterId, Method.POST);

            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Removing matter") + ex.Message,ex);
            }
        }

        /// <summary>
        /// Returns true only when the RestSharp ping succeeds and, if a proxy is configured, the
        /// direct probe also returns normally; an exception from the probe skips the ping and lands
        /// in the catch.
        /// </summary>
        public bool canConnect()
        {
            var conn = false;
            try
            {
                if(client.RestClient.Proxy != null)
                {
                    // proxyResponse may set isValidProxy itself before rethrowing; the response it
                    // returns has already been closed, so it is ignored here.
                    proxyResponse(client, "/ping", Method.GET);
                    isValidProxy = true;
                }
                // The ping runs through CallAPI, so an error status also reaches the matching
                // handler before its exception is caught below.
                CallAPI<RestResponse>("/ping", Method.GET);
                conn = true;
            }
            catch (Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Testing Connection to REST API") + ex.Message, ex);

            }
            return conn;
        }

        public bool validProxy()
        {
            // False until canConnect, proxyResponse or a non-silent 407 writes the flag.
            return isValidProxy;
        }

        public List<Matter> searchMatters(MatterSearch search, int page, int pageSize)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("page", page.ToString());
            parameters.Add("pageSize", pageSize.ToString());
           
            try
            {
                // Paging travels in the query and the search object, serialized by the ApiClient,
                // is the POST body; these arguments pick the queryParams overload.
                return CallAPI<List<Matter>>("/matters/search", Method.POST,parameters, client.Serialize(search));

            }
            catch (Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Searching matters") + ex.Message,ex);
            }
            return new List<Matter>();
        }

        public void addMatterToFilter(string matterTypeId, string filterId, ItemIdentifier matterId)
        {
            try
            {
                // The ItemIdentifier object, not a bare id string, is serialized as the body; the
                // response is taken as RestResponse and dropped.
                CallAPI<RestResponse>("/matters/" + matterTypeId + "/filters/" + filterId + "/add", Method.POST, client.Serialize(matterId));
            }
            catch (Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Adding Matter to Filter") + ex.Message, ex);
            }
        }
      
        internal List<Filter> GetEntityFilters()
        {
            try
            {
                // Returns the entity filters, or an empty list after logging a failure.
                return CallAPI<List<Filter>>("/entities/filters", Method.GET);

            }
            catch (Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Entity Filters") + ex.Message, ex);
            }
            return new List<Filter>();
        }

        internal List<Entity> GetFilteredEntities(string filterId, int page, int pageSize)
        {
            var parameters = new Dictionary<string,string>();
            parameters.Add("page", page.ToString());
            parameters.Add("pageSize", pageSize.ToString());
            try
            {
                // filterId is placed in the path without the blank check that GetFilteredInvoices
                // applies.
                return CallAPI<List<Entity>>("/entities/filters/" + filterId, Method.GET,parameters);
            }
            catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Filtered Entities ") + ex.Message, ex);
            }
            return new List<Entity>();
        }

        internal Entity GetEntity(string entityId)
        {
            if (!string.IsNullOrWhiteSpace(entityId))
            {
                try
                {
                    // Blank ids are refused before the request; both that case and a failed call
                    // return null.
                    return CallAPI<Entity>("/entities/" + entityId, Method.GET);

                }
                catch (Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Entity") + ex.Message, ex);
                }
            }
            else log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Entity") + "Entity ID was null or empty");
            return null;
        }

        public List<Entity> searchEntities(EntitySearch search, int page, int pageSize)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("page", page.ToString());
            parameters.Add("pageSize", pageSize.ToString());
            
            try
            {
                // Same shape as searchMatters: paging in the query, the serialized search object
                // as the POST body.
                return CallAPI<List<Entity>>("/entities/search", Method.POST, parameters, client.Serialize(search));
            }
            catch (Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Searching entities") + ex.Message,ex);
            }
            return new List<Entity>();
        }

        public void addEntityToFilter(string filterId, ItemIdentifier entityId)
        {
            try
            {
                // Posts the serialized identifier object to the filter's add endpoint; nothing is
                // returned to the caller.
                CallAPI<RestResponse>("/entities/filters/" + filterId + "/add", Method.POST, client.Serialize(entityId));
            }
            catch (Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Adding Entity") + ex.Message, ex);
            }
        }

        public List<FolderObject> GetChildFolders(string parentId)
        {
            var parameters = new Dictionary<string, string>();
            try
            {
                // Lists the children of parentId; the id is put in the path unchecked, and
                // failures become an empty list.
                return CallAPI<List<FolderObject>>("/folders/" + parentId + "/children", Method.GET);
            }
            catch (Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Child Folders") + ex.Message, ex);
            }
            return new List<FolderObject>();
        }

        public FolderObject GetFolder(string folderId)
        {
            if (!string.IsNullOrWhiteSpace(folderId))
            {
                try
                {
                    // Blank ids are refused before the request; both that case and a failed call
                    // return null.
                    return CallAPI<FolderObject>("/folders/" + folderId, Method.GET);
                    
                }
                catch (Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Folder") + ex.Message, ex);
                }
            }
            else log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Folder") + "Folder ID is null or empty");
            return null;
        }

        public string CreateFolder(FolderObject newFolder)
        {
            try
            {
                // Only the Id of the returned ItemIdentifier is handed back. If the body
                // deserializes to null, reading Id throws inside the try, so the caller gets "" as
                // for any other failure.
                return CallAPI<ItemIdentifier>("/folders", Method.POST,client.Serialize(newFolder)).Id;
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Creating Folder") + ex.Message,ex);
            }
            return "";
        }

        public List<FileType> GetFileTypes()
        {
            try
            {
                // File types come back as a list, or an empty list after a logged failure.
                return CallAPI<List<FileType>>("/files/types", Method.GET);
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting File Types") + ex.Message,ex);
            }
            return new List<FileType>();
        }

        public List<FileObject> GetFiles(string folderId)
        {
            if (!string.IsNullOrWhiteSpace(folderId))
            {
                var parameters = new Dictionary<string, string>();
                // The folder is sent as the folderId query parameter, not in the path.
                parameters.Add("folderId", folderId);
                try
                {
                    return CallAPI<List<FileObject>>("/files", Method.GET, parameters);
                    
                }
                catch (Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Files") + ex.Message, ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Files") + "Folder Id was null or empty");
            return new List<FileObject>();
        }

        public FileObject GetFile(string fileId, bool includeContent)
        {
            if (!string.IsNullOrWhiteSpace(fileId))
            {
                var parameters = new Dictionary<string, string>();
                // Sent as the literal strings "true" or "false". With true, a response holding a
                // string-valued content field goes through CallAPI's FileObject branch, which
                // decodes the base64 into bytes.
                parameters.Add("includeContent", includeContent ? "true" : "false");
                try
                {
                    return CallAPI<FileObject>("/files/" + fileId, Method.GET, parameters);
                    
                }
                catch (Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Getting File") + ex.Message, ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Getting File") + "File Id was empty or null");
            return null;
        }

        public FileObject UpdateFile(FileObject docRead)
        {
            if (docRead != null)
            {
                try
                {
                    // A PUT to /files/{docRead.Id} with the whole object serialized; the reply is
                    // read back through the same FileObject handling that GetFile uses.
                    return CallAPI<FileObject>("/files/" + docRead.Id, Method.PUT, client.Serialize(docRead));
                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Updating File") + ex.Message,ex);
                }
            }
            else log.Error(ERROR_MESSAGE.Replace("{action}", "Updating File") + "Document to update was null");
            return null;
        }

        public ItemIdentifier CreateFile(FileObject file)
        {
            if (file != null)
            {
                try
                {
                    // Serialization sits inside the try, so a serialization error is logged and
                    // returns null like a request error.
                    string json = client.Serialize(file);
                    return CallAPI<ItemIdentifier>("/files/", Method.POST, json);
                }
                catch (Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Creating File") + ex.Message,ex);
                }
                finally
                {
                    // This finally runs whether or not the POST succeeded and disposes the
                    // caller's FileObject, so the caller must not use it afterwards. Setting file
                    // to null only clears the local reference, and GC.Collect forces a full
                    // collection.
                    file.Dispose();
                    file = null;
                    GC.Collect();
                }
            } else log.Error(ERROR_MESSAGE.Replace("{action}", "Creating File") + "The file parameter was null");
            return null;
        }

        public void DeleteFile(string fileId)
        {
            if (!string.IsNullOrWhiteSpace(fileId))
            {
                try
                {
                    // DELETE on the file path; the response is not inspected beyond the status
                    // checks in CallAPI.
                    CallAPI<RestResponse>("/files/" + fileId, Method.DELETE);

                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Deleting File") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Deleting File") + "File Identifier was Null or empty");
        }

        public ItemIdentifier CopyFile(string toCopyId, string newFolderId)
        {
            if (!string.IsNullOrWhiteSpace(toCopyId) && !string.IsNullOrWhiteSpace(newFolderId))
            {
                var parameters = new Dictionary<string, string>();
                parameters.Add("folderId", newFolderId);
                try
                {
                    // A bodiless POST; the destination travels as the folderId query parameter,
                    // and the identifier of the new copy is returned, or null on a blank argument
                    // or failure.
                    return CallAPI<ItemIdentifier>("/files/" + toCopyId + "/copy", Method.POST, parameters);

                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Copying File") + ex.Message,ex);
                }
            }
            else log.Error(ERROR_MESSAGE.Replace("{action}", "Copying File") + "Target folder or Id of file was null or empty or contains only white-space characters");
            return null;
        }

        public void removeEntity(string filterId, string entityId)
        {
            if (!string.IsNullOrWhiteSpace(filterId) && !string.IsNullOrWhiteSpace(entityId))
            {
                try
                {
                    // Both ids must be non-blank; the entity is purged from the filter with a
                    // bodiless POST.
                    CallAPI<RestResponse>("/entities/filters/" + filterId + "/purge/" + entityId, Method.POST);

                } catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Removing entity") + ex.Message,ex);
                }
            }else  log.Error(ERROR_MESSAGE.Replace("{action}", "Removing entity") + "Filter or Entity was null or empty");
        }

        public void MoveFile(string toMoveId, string newFolderId)
        {
            if (!string.IsNullOrWhiteSpace(toMoveId) && !string.IsNullOrWhiteSpace(newFolderId))
            {
                var parameters = new Dictionary<string, string>();
                parameters.Add("folderId", newFolderId);
                try
                {
                    // Same request shape as CopyFile but against the move endpoint, with the
                    // response discarded.
                    CallAPI<RestResponse>("/files/" + toMoveId + "/move", Method.POST, parameters);
                }
                catch (Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Moving File") + ex.Message, ex);
                }
            }
            else log.Error(ERROR_MESSAGE.Replace("{action}", "Moving File") + "Target folder or origin folder were null or empty");
        }

        public void CheckOut(string fileId)
        {
            if (!string.IsNullOrWhiteSpace(fileId))
            {
                try
                {
                    // A bodiless POST to the file's checkOut endpoint; failures are only logged.
                    CallAPI<RestResponse>("/files/" + fileId + "/checkOut", Method.POST);
                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Checking out file") + ex.Message,ex);
                }
            }
            else log.Error(ERROR_MESSAGE.Replace("{action}", "Checking out file") + "File identifier was null or empty");
        }

        public void CheckIn(string fileId, FileCheckIn checkIn)
        {
            if (!string.IsNullOrWhiteSpace(fileId) && checkIn != null)
            {
                try
                {
                    // Requires both a non-blank id and a non-null checkIn object, which is
                    // serialized as the POST body.
                    CallAPI<RestResponse>("/files/" + fileId + "/checkIn", Method.POST, client.Serialize(checkIn));
                }
                catch (Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Checking In file") + ex.Message,ex);
                }
            }
            else log.Error(ERROR_MESSAGE.Replace("{action}", "Checking In File") + "File identifier or file was null");
        }

        internal void UndoCheckOut(string fileId)
        {
            try
            {
                // Undoes a checkout with DELETE on the checkOut path, written here with a trailing
                // slash; fileId is not checked first.
                CallAPI<RestResponse>("/files/" + fileId + "/checkOut/", Method.DELETE);
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Undoing Checkout") + ex.Message,ex);
            }
        }
        public List<FileObject> GetPreviousFileVersions(string fileId)
        {
            if (!string.IsNullOrWhiteSpace(fileId))
            {
                try
                {
                    // Versions come back as FileObject entries through the list path of CallAPI,
                    // not through the single-FileObject content branch.
                    return CallAPI<List<FileObject>>("/files/" + fileId + "/versions", Method.GET);
                    
                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Previous File Versions") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Getting previous file versions") + "File Identifier was null or empty");
            return new List<FileObject>();
        }

        public List<FileObject> GetRecentlyViewedFiles()
        {
            try
            {
                // The list of recent files, or an empty list after a logged failure.
                return CallAPI<List<FileObject>>("/files/recent", Method.GET);
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Recently Viewed Files") + ex.Message,ex);
            }
            return new List<FileObject>();
        }

        public void UpdateAppointment(Appointment appointment)
        {
            if (appointment != null)
            {
                try
                {
                    // The path id comes from the appointment object itself; the serialized object
                    // is the PUT body and the response is dropped.
                    CallAPI<RestResponse>("/appointments/" + appointment.Id , Method.PUT, client.Serialize(appointment));
                } catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Updating appointment") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Updating appointment") + "Appointment was null");
        }

        public Appointment GetAppointment(string appointmentId)
        {
            if (!string.IsNullOrWhiteSpace(appointmentId))
            {
                try
                {
                    // Passes silent = true, so an error status calls the handler's no-argument
                    // overload rather than passing the server message; on a 407 it also leaves
                    // isValidProxy unchanged.
                    return CallAPI<Appointment>("/appointments/" + appointmentId, Method.GET, "", true);
                    
                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Getting appointment") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Getting appointment") + "Appointment Identifier was null or empty");
            return null;
        }

        public List<AppointmentType> GetAppointmentTypes()
        {
            try
            {
                // The appointment types, or an empty list after a logged failure.
                return CallAPI<List<AppointmentType>>("/appointments/types", Method.GET);
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting appointment types") + ex.Message, ex);
            }
            return new List<AppointmentType>();
        }

        public List<Appointment> GetAppointments(string start = null)
        {
            try
            {
                var parameters = new Dictionary<string, string>();
                // start defaults to null and is added as the asOf value as it stands. Because the
                // dictionary is built inside the try, any failure here is logged as well.
                parameters.Add("asOf", start);
                return CallAPI<List<Appointment>>("/appointments", Method.GET, parameters);
            }
            catch (Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Appointments List") + ex.Message, ex);
            }
            return new List<Appointment>();
        }

        public bool DeleteAppointment(string appointmentId)
        {
            // Becomes true only when CallAPI returns without throwing; blank ids and failures both
            // leave it false.
            bool deleted = false;
            if (!string.IsNullOrWhiteSpace(appointmentId))
            {
                try
                {
                    CallAPI<RestResponse>("/appointments/" + appointmentId, Method.DELETE);
                    deleted = true;
                } catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Deleting appointment") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Deleting appointment") + "Appointment identifier was null or empty");
            return deleted;
        }

        public void UpdateAppointment(string appointmentId, Appointment updatedAppointment)
        {
            if (!string.IsNullOrWhiteSpace(appointmentId) && updatedAppointment != null)
            {
                try
                {
                    // Unlike the one-argument overload, the path is built from appointmentId and
                    // not from the object's Id.
                    CallAPI<RestResponse>("appointments/" + appointmentId, Method.PUT, client.Serialize(updatedAppointment));
                } catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Updating appointment") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Updating Appointment") + "Appointment Id or appointment was null or empty");
        }

        public string CreateAppointment(Appointment newAppointment)
        {
            if (newAppointment != null)
            {
                try
                {
                    // Only the new Id is returned; "" signals a null argument or any failure,
                    // including a null identifier in the response.
                    return CallAPI<ItemIdentifier>("/appointments/", Method.POST, client.Serialize(newAppointment)).Id;
                } catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Creating appointment") + ex.Message,ex);
                }
            }
            else log.Error(ERROR_MESSAGE.Replace("{action}", "Creating appointment") + "Appointment to create was null");
            return "";
        }

        public List<string> GetDeletedEvents(string eventType, string idList)
        {
            // The same list endpoints as GetAppointments and GetTasks, but with validate=true and
            // idList, and the reply is read as a list of strings.
            var parameters = new Dictionary<string,string>();
            parameters.Add("validate", "true");
            parameters.Add("idList", idList);
            // String.Equals is ordinal and case-sensitive, so "task" matches neither constant.
            // Unknown types and failures both return null, unlike the other list methods, which
            // return empty lists.
            if (eventType.Equals(APPOINTMENTTYPE))
            {
               
                try
                {
                    return CallAPI<List<string>>("/appointments", Method.GET, parameters);
                } catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Getting deleted appointments") + ex.Message,ex);
                }
            }
            else if (eventType.Equals(TASKTYPE))
            {
                
                try
                {
                    return CallAPI<List<string>>("/tasks", Method.GET, parameters);
                }
                catch (Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Getting deleted tasks") + ex.Message, ex);
                }
            }
            else log.Error("Event type " + eventType + " not valid", new ArgumentException("Event type received not valid"));
            return null;
        }

        public List<TaskType> GetTaskTypes()
        {
            try
            {
                // The task types, or an empty list after a logged failure.
                return CallAPI<List<TaskType>>("/tasks/types", Method.GET);
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Task Types") + ex.Message,ex);
            }
            return new List<TaskType>();
        }

        public List<Activity> GetTaskActivities()
        {
            try
            {
                // The task activities, or an empty list after a logged failure.
                return CallAPI<List<Activity>>("/tasks/activities", Method.GET);

            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting task activities") + ex.Message,ex);
            }
            return new List<Activity>();
        }

        public List<Task> GetTasks(String asOf = null)
        {
            try
            {
                var parameters = new Dictionary<string, string>();
                // asOf defaults to null and is added to the query parameters as it stands, as in
                // GetAppointments.
                parameters.Add("asOf", asOf);
                return CallAPI<List<Task>>("/tasks", Method.GET, parameters);
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Task") + ex.Message,ex);
            }
            return new List<Task>();
        }

        public string CreateTask(Task task)
        {
            if (task != null)
            {
                try
                {
                    // Returns the created task's Id, or "" for a null task or any failure.
                    return CallAPI<ItemIdentifier>("/tasks", Method.POST, client.Serialize(task)).Id;
                } catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Creating Task") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Creating Task") + "Task object to be created was empty");
            return "";
        }

        public Task GetTask(String id)
        {
            if (!string.IsNullOrWhiteSpace(id))
            {
                try
                {
                    // Uses silent mode like GetAppointment, so handlers get no message text for
                    // this request.
                    return CallAPI<Task>("/tasks/" + id, Method.GET, "",true);
                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Task") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Task") + "Task identifier was null or empty");
            return null;
        }

        public void UpdateTask(Task task)
        {
            if (task != null)
            {
                try
                {
                    // The task's own Id forms the path; the serialized task is the PUT body.
                    CallAPI<RestResponse>("/tasks/" + task.Id, Method.PUT, client.Serialize(task));
                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Updating Task") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Updating task") + "Task object to update was null");
        }

        public void DeleteTask(String id)
        {
            try
            {
                // The id goes into the path unchecked, and errors are only logged.
                CallAPI<RestResponse>("/tasks/" + id, Method.DELETE);
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Deleting task") + ex.Message,ex);
            }
        }

        public List<Filter> GetInvoiceFilters()
        {
            try
            {
                // The invoice filters, or an empty list after a logged failure.
                return CallAPI<List<Filter>>("/invoices/filters", Method.GET);
                
            }catch(Exception ex)
            {
                log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Invoice Filters") + ex.Message,ex);
            }
            return new List<Filter>();
        }

        public List<Invoice> GetFilteredInvoices(string filterId, int page, int pageSize)
        {
            if (!string.IsNullOrWhiteSpace(filterId))
            {
                var parameters = new Dictionary<string, string>();
                parameters.Add("page", page.ToString());
                parameters.Add("pageSize", pageSize.ToString());
                try
                {
                    // The filter id forms the path directly under /invoices, with paging passed as
                    // query parameters.
                    return CallAPI<List<Invoice>>("/invoices/" + filterId, Method.GET, parameters);
                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Filtered Invoices") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Filtered Invoices") + "Filter Identifier was null or empty");
            return new List<Invoice>();
        }

        public void ApproveInvoice(string invoiceId)
        {
            if (!string.IsNullOrWhiteSpace(invoiceId))
            {
                try
                {
                    // A bodiless POST to the approval endpoint; there is no result to return.
                    CallAPI<RestResponse>("/invoices/" + invoiceId + "/approval", Method.POST);
                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Approving Invoice") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Approving Invoice") + "Invoice identifier was null or empty");
        }

        public void RejectInvoice(string invoiceId, RejectionComments comments)
        {
            if (!string.IsNullOrWhiteSpace(invoiceId))
            {
                try
                {
                    // Only the invoice id is checked; comments are serialized as given for the
                    // rejection body.
                    CallAPI<RestResponse>("/invoices/" + invoiceId + "/rejection", Method.POST, client.Serialize(comments));
                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Rejecting Invoice") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Rejecting Invoice") + "Invoice identifier was null or empty");
        }

        public void OnHoldInvoice(string invoiceId)
        {
            if (!string.IsNullOrWhiteSpace(invoiceId))
            {
                try
                {
                    // A bodiless POST to the onHold endpoint; failures are only logged.
                    CallAPI<RestResponse>("/invoices/" + invoiceId + "/onHold", Method.POST);
                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "changing an invoice to on Hold Status") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "changing an invoice to on Hold Status") + "Invoice identifier was null or empty");
        }

        public string GetInvoiceSummary(string invoiceId)
        {
            if (!string.IsNullOrWhiteSpace(invoiceId))
            {
                try
                {
                    // Requested with Accept: text/html and read as a string through the default
                    // deserialization path.
                    return CallAPI<String>("/invoices/" + invoiceId + "/summary", "text/html" ,Method.GET);

                }catch(Exception ex)
                {
                    log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Invoice Summary") + ex.Message,ex);
                }
            }else log.Error(ERROR_MESSAGE.Replace("{action}", "Getting Invoice Summary") + "Invoice identifier was null or empty");
            return "";
        }
      
        /// <summary>
        /// Adds the Accept header and sends no query parameters. Each typed exception is rewrapped
        /// as a plain Exception whose message names the status; only the last catch keeps the
        /// original as InnerException, so callers never see the typed exceptions from this
        /// overload.
        /// </summary>
        private T CallAPI<T>(String endPoint, String accepts, Method method, String postBody = "")
        {
            var headerParams = new Dictionary<String, String>();
            headerParams.Add("Accept", accepts);
            try
            {
                return CallAPI<T>(endPoint, method, new Dictionary<string, string>(), headerParams, postBody);
            }catch(AuthenticationFailureException ex)
            {
                throw new Exception("CALLAPI - Authentication could not be performed, details. " + ex.Message);
            }
            catch (NotFoundException ex)
            {
                throw new Exception("CALLAPI - Resource not found, details. " + ex.Message);
            }
            catch (ServiceNotAvailableException ex)
            {
                throw new Exception("CALLAPI - Service not available, details. " + ex.Message);
            }
            catch (BadRequestException ex)
            {
                throw new Exception("CALLAPI - Bad request, details. " + ex.Message);
            }
            catch (InternalServerException ex)
            {
                throw new Exception("CALLAPI - Internal Server Error, details. " + ex.Message);
            }catch(MethodNotAllowedException ex)
            {
                throw new Exception("CALLAPI - Method Not Allowed, details. " + ex.Message);
            }catch(ForbiddenException ex)
            {
                throw new Exception("CALLAPI - Forbidden Operation, details. " + ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("CALLAPI - Exception ocurred, details. " + ex.Message, ex);
            }
        }

        private T CallAPI<T>(String endPoint, Method method,string postBody ="", bool silent = false)
        {
            try
            {
                // Forwards with an empty query dictionary and passes on whatever the core overload
                // throws.
                return CallAPI<T>(endPoint, method, new Dictionary<string, string>(),postBody,silent);
            }catch(Exception ex)
            {
                throw ex;
            }
        }

        private T CallAPI<T>(String endPoint,Method method, Dictionary<string,string> queryParams, String postBody = "", bool silent = false)
        {
            try
            {
                // Adds an empty header dictionary and forwards to the core overload.
                return CallAPI<T>(endPoint, method, queryParams, new Dictionary<string, string>(), postBody, silent);
            }catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The single point that sends requests. An error status notifies the matching handler and
        /// then throws; a success status converts the body to T.
        /// </summary>
        private T CallAPI<T>(String endPoint, Method method, Dictionary<string,string> queryParams, 
                                   Dictionary<string,string> headers, String postBody = "", bool silent = false)
        {
            // The remaining arguments are empty collections, so no form or file parameters are
            // added; the result is cast to RestResponse for its status and content.
            var response = (RestResponse)client.CallApi(endPoint, method, queryParams, postBody, headers,
                                    new Dictionary<string,string>(), new Dictionary<string, FileParameter>(),
                                    new String[] {});

            String message = "";
            // RestSharp reports status 0 when no HTTP response arrived, for example on a name
            // lookup failure or a timeout; no handler is called for it.
            if(response.StatusCode == 0)
            {
                throw new Exception("Host not found - Connection timed out " + response.ErrorMessage);
            }
            // Every status other than 200, including other 2xx codes, first tries to extract a
            // message from a JSON body.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                try
                {
                    // Keys are tried in the order message, error_description, not_found. If the
                    // body is not a JSON object, or none of the keys exists so the last lookup
                    // fails, the catch takes the raw body as the message and forces silent, so
                    // handlers get the no-argument call.
                    var jResponse = JObject.Parse(response.Content);
                    if (jResponse["message"] != null)
                    {
                        message = jResponse["message"].ToString();
                    }
                    else if (jResponse["error_description"] != null)
                    {
                        message = jResponse["error_description"].ToString();
                    }
                    else
                    {
                        message = jResponse["not_found"].ToString();
                    }
                }catch(Exception)
                {
                    silent = true;
                    message = response.Content;
                }
            }

            // Each handled status calls its handler and then throws, so a handler cannot turn an
            // error into a result. The exception passes through the forwarding overloads to the
            // public method's catch.
            switch (response.StatusCode)
            {
                case HttpStatusCode.NotFound:
                    if (!silent)
                    {
                        notFoundHandler.handleNotFoundException(message);
                    }
                    else notFoundHandler.handleNotFoundException();
                    throw new NotFoundException(message);
                case HttpStatusCode.Unauthorized:
                    if (!silent)
                    {
                        authHandler.HandleAuthenticationFailure(message);
                    }else authHandler.HandleAuthenticationFailure();
                    throw new AuthenticationFailureException(message);
                    
                case HttpStatusCode.ServiceUnavailable:
                    if (!silent) {
                        serviceUnavailableHandler.HandleServiceUnavailable(message);
                   } else serviceUnavailableHandler.HandleServiceUnavailable();
                    throw new ServiceNotAvailableException(message);

                case HttpStatusCode.BadRequest:
                    if (!silent)
                    {
                        badRequestHandler.handleBadRequestException(message);
                    }else badRequestHandler.handleBadRequestException();
                    throw new BadRequestException(message);

                case HttpStatusCode.InternalServerError:
                    // A 500 calls no handler and carries the raw body rather than the extracted
                    // message.
                    throw new InternalServerException(response.Content);

                case HttpStatusCode.MethodNotAllowed:
                    if (!silent)
                    {
                        methodNotAllowedHandler.HandleMethodNotAllowed(message);
                    }else methodNotAllowedHandler.HandleMethodNotAllowed();
                    throw new MethodNotAllowedException(message);
                case HttpStatusCode.Forbidden:
                    if (!silent)
                    {
                        forbiddenHandler.HandleForbiddenException(message);
                    }
                    else forbiddenHandler.HandleForbiddenException();
                    throw new ForbiddenException(message);
                // A 407 comes from the proxy. Outside silent mode it marks the proxy invalid; in
                // every case it calls the authentication handler's no-argument overload and throws
                // with the raw body.
                case HttpStatusCode.ProxyAuthenticationRequired:
                    if (!silent)
                    {
                        isValidProxy = false;
                    }
                    authHandler.HandleAuthenticationFailure();
                    throw new AuthenticationFailureException(response.Content);
                // Like a 500, any other 4xx or 5xx status, such as 409 or 429, reaches no handler;
                // it only throws with the status and the server's message.
                case HttpStatusCode status when (int)status >= 400:
                    throw new Exception("HTTP " + (int)status + " " + status + " - " + message);
                // All other statuses, any 2xx or 3xx, are treated as success and deserialized.
                default:
                    log.Debug("CallAPI() - response status code: " + response.StatusCode);

                    // Callers that ignore the result request RestResponse, and they get the
                    // response object back without the body being read.
                    if (typeof(T) == typeof(RestResponse))
                    {
                        return (T)Convert.ChangeType(response, typeof(T));
                    }
                    // Taken only for FileObject when the body holds a string-valued content field.
                    // The base64 text is cut out so the remaining JSON can be deserialized without
                    // it, and is then decoded straight into bytes.
                    if (typeof(T) == typeof(FileObject) && !String.IsNullOrEmpty(response.Content) && response.Content.Contains("\"content\":\""))
                    {
                        // start is the index just past the marker. For the body {"content":"QUJD"}
                        // the marker begins at index 1 and is 11 characters long, so start is 12.
                        // Only the first occurrence of the marker is used.
                        var start = response.Content.IndexOf("\"content\":\"") + "\"content\":\"".Length;
                        // "length" is the number of characters from start up to the closing
                        // quote. In the same example it is 4, so chArr[start, start+length) is
                        // "QUJD". This relies on base64 never containing a quote or an escape.
                        var length = response.Content.IndexOf('"',start) - start;
                        // The body is copied into a char array, then the response and its Content
                        // are dropped with forced collections, so the large body string need not
                        // stay reachable alongside the later copies.
                        var chArr = response.Content.ToCharArray();
                        response.Content = null;
                        response = null;
                        GC.Collect();
                        var sb = new StringBuilder();
                        // The JSON is rebuilt from the characters before start, which end with the
                        // opening quote, and those from the closing quote onward, so the content
                        // value becomes empty; the example turns into {"content":""}.
                        sb.Append(Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(chArr, 0, start)));
                        sb.Append(Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(chArr, start+length, chArr.Length-start-length)));
                        GC.Collect();
                        // Only the base64 characters are kept, copied out of chArr before that
                        // array is released.
                        char[] base64Chars = new char[length];
                        Array.Copy(chArr, start, base64Chars, 0, length);
                        chArr = null;
                        GC.Collect();
                        
                       // The deserialized file then gets a new FileContent holding the decoded
                       // bytes. Its ContentType is overwritten with the MIME type that MimeMapping
                       // derives from the file name's extension.
                       var file = (JsonConvert.DeserializeObject<FileObject>(sb.ToString()));
                        file.Content = new FileContent();
                        file.Content.Content = Convert.FromBase64CharArray(base64Chars, 0, length);
                        file.ContentType = MimeMapping.GetMimeMapping(file.Name);
                        base64Chars = null;
                        GC.Collect();

                        return (T)Convert.ChangeType(file, typeof(T));

                    }

                    try
                    {
                        // Every other type, including string for the summary endpoints and lists,
                        // is converted by ApiClient.Deserialize from the body and the target type.
                        return (T)client.Deserialize(response.Content, typeof(T), null);
                        
                    }catch(Exception ex)
                    {
                        throw ex;
                    }
            }
        }

        /// <summary>
        /// Sends one request to BasePath + endPoint outside RestSharp, using the RestClient's
        /// proxy, its credentials and the user agent, with a 30-second timeout and no keep-alive.
        /// On success the returned response has already been closed by the finally, so only the
        /// fact that no exception was thrown is usable.
        /// </summary>
        private System.Net.HttpWebResponse proxyResponse(ApiClient client, string endPoint, Method method)
        {
            HttpWebResponse response = null;
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(client.BasePath+endPoint);
            request.Method = method.ToString();
            request.UserAgent = client.RestClient.UserAgent;
            request.Proxy = client.RestClient.Proxy;
            request.Credentials = client.RestClient.Proxy.Credentials;
            request.Timeout = 30000;
            request.KeepAlive = false;
            {
                try
                {
                    return response = (HttpWebResponse)request.GetResponse();
                }
                catch (System.Net.WebException ex)
                {
                    // For HTTP error statuses the WebException carries the response. The statuses
                    // 502, 504, 500, 404, 503 and 408 set isValidProxy; any other, such as 407, is
                    // only logged. The response is closed, and the exception is rethrown in every
                    // case.
                    System.Net.HttpWebResponse webResponse = ex.Response as System.Net.HttpWebResponse;
                    if (webResponse != null)
                    {

                        switch (webResponse.StatusCode)
                        {
                            case HttpStatusCode.BadGateway:
                                isValidProxy = true;
                                break;
                            case HttpStatusCode.GatewayTimeout:
                                isValidProxy = true;
                                break;
                            case HttpStatusCode.InternalServerError:
                                isValidProxy = true;
                                break;
                            case HttpStatusCode.NotFound:
                                isValidProxy = true;
                                break;
                            case HttpStatusCode.ServiceUnavailable:
                                isValidProxy = true;
                                break;
                            case HttpStatusCode.RequestTimeout:
                                isValidProxy = true;
                                break;
                            default:
                                log.Debug("proxyResponse() - response status code: " + webResponse.StatusCode);
                                break;
                        }
                        webResponse.Close();
                    } else
                    {
                        // With no HTTP response at all, such as a connection failure or a timeout,
                        // the flag is also set true before the exception is rethrown.
                        isValidProxy = true;
                        throw ex;
                    }
                    throw ex;
                }finally
                {
                    // response is non-null only after GetResponse succeeded; the error path closes
                    // its own webResponse separately.
                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }
        }
    }
}
