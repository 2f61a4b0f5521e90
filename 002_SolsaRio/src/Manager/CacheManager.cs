/*
 * Holds process-wide in-memory state through a single lazily created instance. This covers pending
 * appointment, task and mail edits and appointment deletes keyed by string, cached all-day UTC
 * date pairs, refresh flags and a flag for a one-time notice. Each map's add, get and remove
 * follow one pattern: add replaces any existing entry, get returns null for a null or unknown key,
 * and remove ignores an absent key. AppointmentManager reads and clears appointment edits by
 * Outlook EntryID and reads and writes allDayUTCDates by server id.
 */
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SolsaRio.Manager
{
    public class CacheManager
    {
        public const string UNASSIGNED = "unassigned";

        /// <summary>
        /// The shared instance, set on the first getInstance call and reused after that.
        /// </summary>
        private static CacheManager local;

        private IOfficeService officeService;
        public Controller controller;
        public bool refreshUserContactUniqueKey = false;

        public static CacheManager getInstance()
        {
            // The first call builds the instance with the service from
            // OfficeServiceImpl.GetInstance, which also creates a Controller and the empty maps.
            if (local == null) local = new CacheManager(OfficeServiceImpl.GetInstance());

            return local;
        }

        private CacheManager(IOfficeService officeService)
        {
            this.officeService = officeService;
            // The controller is given the same office service the cache holds.
            this.controller = new Controller(officeService);
            initializeCache();
        }

        private Dictionary<string, TCDataItem> appointmentEdits { get; set; }
        private Dictionary<string, TCDataItem> appointmentDeletes { get; set; }
        private Dictionary<string, TCDataItem> taskEdits { get; set; }
        private Dictionary<string, TCDataItem> mailEdits { get; set; }

        private Dictionary<string, Galsator.Common.Rest.Model.Appointment> appointments { get; set; }

        public Dictionary<string, List<Galsator.Common.Rest.Model.Task>> matterTasks { get; set; }

        public Dictionary<string, List<Galsator.Common.Rest.Model.Appointment>> projectAppointments { get; set; }

        /// <summary>
        /// Keyed by server appointment id. Each list holds the all-day start at index 0 and the end
        /// at index 1, both in UTC, as written by AppointmentManager.setDatesToSuite.
        /// </summary>
        public Dictionary<string, List<DateTime>> allDayUTCDates { get; set; }

        private ServerSideSettings serverSideSettings { get; set; }

        private string userContactUniqueKey { get; set; }

        public bool refreshProjects { get; set; } 
        
        public bool refreshAppointments { get; set; }
        public bool refreshTasks { get; set; }

        /// <summary>
        /// Starts true; AppointmentManager.update sets it false after showing the missing-event
        /// notice.
        /// </summary>
        public bool showMessage { get; set; } = true;

        private void initializeCache()
        {
            // Created in every state: the first getInstance may come before the login.
            {
                appointmentEdits = new Dictionary<string, TCDataItem>();
                appointmentDeletes = new Dictionary<string, TCDataItem>();
                taskEdits = new Dictionary<string, TCDataItem>();
                mailEdits = new Dictionary<string, TCDataItem>();
                allDayUTCDates = new Dictionary<string, List<DateTime>>();              
            }
        }

        internal Galsator.Common.Rest.Model.Appointment getAppointment(string appointmentKey)
        {
            return appointments.ContainsKey(appointmentKey) ? appointments[appointmentKey] : null;
        }

        /// <summary>
        /// Replaces any edit already stored under the key. A null key makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public void addMailEdit(string key, MailDataItem dataItem)
        {
            
                if (mailEdits.ContainsKey(key))
                {
                    mailEdits.Remove(key);
                }
                mailEdits.Add(key, dataItem);
            
        }

        /// <summary>
        /// A null or unknown key yields null rather than throwing, so callers can pass an unset id.
        /// </summary>
        public TCDataItem getMailEdit(string key)
        {
            TCDataItem dataItem = null;
            if (key != null)
            {            
                    if (mailEdits.ContainsKey(key))
                    {
                        dataItem = mailEdits[key];
                    }               
            }
            return dataItem;
        }

        /// <summary>
        /// Stored under the Outlook EntryID, which translate and update use to look the edit up
        /// again.
        /// </summary>
        public void addAppointmentEdit(string key, AppointmentDataItem dataItem)
        {
            if (appointmentEdits.ContainsKey(key))
            {
                appointmentEdits.Remove(key);
            }
            appointmentEdits.Add(key, dataItem);
        }  
    
        public TCDataItem getAppointmentEdit(string key)
        {
            TCDataItem dataItem = null;
            if (key != null)
            {
                if (appointmentEdits.ContainsKey(key))
                {
                    dataItem = appointmentEdits[key];
                }               
            }
            return dataItem;
        }

        /// <summary>
        /// An unknown key is a no-op. AppointmentManager calls this after creating or updating a
        /// record, whether or not an edit existed.
        /// </summary>
        public void removeAppointmentEdit(string key)
        {
            if (appointmentEdits.ContainsKey(key))
            {
                appointmentEdits.Remove(key);
            }
        }

        public void addTaskEdit(string key, TaskDataItem dataItem)
        {
            
                if (taskEdits.ContainsKey(key))
                {
                    taskEdits.Remove(key);
                }
                taskEdits.Add(key, dataItem);
            
        }

        public TCDataItem getTaskEdit(string key)
        {
            TCDataItem dataItem = null;
            if (key != null)
            {              
                    if (taskEdits.ContainsKey(key))
                    {
                        dataItem = taskEdits[key];
                    }                
            }
            return dataItem;
        }

        public void removeTaskEdit(string key)
        {
            if (taskEdits.ContainsKey(key))
            {
                taskEdits.Remove(key);
            }
        }

        /// <summary>
        /// Keeps one pending delete per key; a second call replaces the first.
        /// </summary>
        public void addAppointmentDelete(string key, AppointmentDataItem dataItem)
        {            
                if (appointmentDeletes.ContainsKey(key))
                {
                    appointmentDeletes.Remove(key);
                }
                appointmentDeletes.Add(key, dataItem);            
        }

        public TCDataItem getAppointmentDelete(string key)
        {
            TCDataItem dataItem = null;
            if (key != null)
            {             
                    if (appointmentDeletes.ContainsKey(key))
                    {
                        dataItem = appointmentDeletes[key];
                    }                
            }
            return dataItem;
        }


        /// <summary>
        /// Removing an absent key does nothing, so this can be called more than once.
        /// </summary>
        public void removeAppointmentDelete(string key)
        {
            if (appointmentDeletes.ContainsKey(key))
            {
                appointmentDeletes.Remove(key);
            }
        }

    }
}
