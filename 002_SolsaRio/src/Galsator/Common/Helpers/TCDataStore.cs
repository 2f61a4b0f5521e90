/*
 * Keeps a persistent two-way mapping between remote keys (uniqueTCCode) and Outlook entry ids for
 * mail, appointments and tasks, plus a separate list of deleted keys. A single instance from
 * getInstance is shared. Its constructor first converts a legacy .ini file, if one exists, and
 * then loads both .ds files from Global.WorkingPath. In memory, datastore maps each key to its
 * record and entryIDIndex maps each entry id back to its key. Every write keeps the two in step
 * and rewrites the whole data file, and the index is rebuilt from the records on each load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Galsator.Common.Rest.Service;

namespace Galsator.Common.Helpers
{
    /// <summary>
    /// ToString gives the line format that loadDataStore parses: type, key, entry id, time. For
    /// example, type 2, key K1, entry E1 and a null time give "2,K1,E1,". Values that contain
    /// commas would shift the columns when the line is read back.
    /// </summary>
    public class AbstractDataStoreObject
    {
        public String uniqueTCCode { get; set; }
        public String outlookEntryID { get; set; }
        public int dataType { get; set; }
        public String dataTime { get; set; }
        public override string ToString()
        {
            return dataType + "," + uniqueTCCode + "," + outlookEntryID + "," + dataTime;
        }
    }
    public class AppointmentDataStoreObject : AbstractDataStoreObject
    {
        public AppointmentDataStoreObject()
        {

        }
        /// <summary>
        /// Copies all four base fields, so a record loaded as the base type can be turned into an
        /// appointment record.
        /// </summary>
        public AppointmentDataStoreObject(AbstractDataStoreObject dsObject)
        {
            this.dataType = dsObject.dataType;
            this.outlookEntryID = dsObject.outlookEntryID;
            this.uniqueTCCode = dsObject.uniqueTCCode;
            this.dataTime = dsObject.dataTime;
        }
    }

    class DocumentDataStoreObject : AbstractDataStoreObject
    {
        public DocumentDataStoreObject()
        {

        }
    }
    public class MailDataStoreObject : AbstractDataStoreObject
    {
        /// <summary>
        /// Written in the fourth column, where other records write dataTime; loadDataStore reads it
        /// back from that column.
        /// </summary>
        public String projectKey { get; set; }
        public bool attachmentsOnly { get; set; }
        public MailDataStoreObject()
        {

        }
        /// <summary>
        /// Copies type, entry id and key but not dataTime, so mail records created through this
        /// constructor keep a null dataTime.
        /// </summary>
        public MailDataStoreObject(AbstractDataStoreObject dsObject)
        {
            this.dataType = dsObject.dataType;
            this.outlookEntryID = dsObject.outlookEntryID;
            this.uniqueTCCode = dsObject.uniqueTCCode;
        }
        public override string ToString()
        {
            // Writes a fifth column for attachmentsOnly, which loadDataStore reads as true only
            // when it equals "true" ignoring case.
            return dataType + "," + uniqueTCCode + "," + outlookEntryID + "," + projectKey + "," + attachmentsOnly;
        }
    }
    public class TaskDataStoreObject : AbstractDataStoreObject
    {
        public TaskDataStoreObject()
        {

        }
        public TaskDataStoreObject(AbstractDataStoreObject dsObject)
        {
            this.dataType = dsObject.dataType;
            this.outlookEntryID = dsObject.outlookEntryID;
            this.uniqueTCCode = dsObject.uniqueTCCode;
            this.dataTime = dsObject.dataTime;
        }
    }
    /// <summary>
    /// Holds the mapping only in memory and reaches disk only through the save methods, which each
    /// rewrite a whole file.
    /// </summary>
    public class TCDataStore
    {
        private static TCDataStore local = null;
        public static Microsoft.Office.Interop.Outlook._Application application = null;
        private IOfficeService officeService;

        /// <summary>
        /// Maps uniqueTCCode to its record. This is the only dictionary written to the data file.
        /// </summary>
        private Dictionary<String, AbstractDataStoreObject> datastore = new Dictionary<string, AbstractDataStoreObject>();
        /// <summary>
        /// Maps an Outlook entry id to its uniqueTCCode. It is never saved; loadDataStore rebuilds
        /// it from the records.
        /// </summary>
        private Dictionary<String, String> entryIDIndex = new Dictionary<string, string>();

        /// <summary>
        /// Key and value are both the deleted key. Only the values are written, one per line.
        /// </summary>
        private Dictionary<String, String> deleted = new Dictionary<string, string>();

        String dataStoreLocation = null;
        String deletedStoreLocation = null;

        /// <summary>
        /// Conversion runs before loading because loadDataStore replaces both dictionaries.
        /// Converted entries therefore survive only because convertDataStore saves them to the .ds
        /// file first.
        /// </summary>
        private TCDataStore(IOfficeService officeService)
        {
            dataStoreLocation = Global.WorkingPath + "GalsatorDataStore.ds";
            deletedStoreLocation = Global.WorkingPath + "GalsatorDeleteds.ds";
            this.officeService = officeService;
            convertDataStore();
            loadDataStore();
            loadDeletedStore();
        }
        /// <summary>
        /// Reads the legacy .ini file. Lines starting with "[" set the current section, and other
        /// lines are "key=entryId". A key of 1 to 19 characters becomes a record of type 2 under a
        /// section containing "Calendar" and type 3 otherwise, with a null time. For example,
        /// "[Calendar]" followed by "A1=E1" is saved as "2,A1,E1,". Duplicate keys or entry ids are
        /// skipped silently.
        /// </summary>
        public void convertDataStore()
        {
            if (File.Exists(dataStoreLocation.Replace(".ds", ".ini")))
            {
                StreamReader dsReader = new StreamReader(dataStoreLocation.Replace(".ds", ".ini"));
                try
                {
                    String valueType = null;
                    String value = dsReader.ReadLine();
                    while (value != null)
                    {
                        if (!value.StartsWith("["))
                        {
                            String[] entries = value.Split('=');
                            if (entries[0].Length < 20 && entries[0].Length > 0)
                            {
                                AbstractDataStoreObject ds = new AbstractDataStoreObject();
                                ds.uniqueTCCode = entries[0];
                                ds.outlookEntryID = entries[1];
                                ds.dataType = valueType.Contains("Calendar") ? 2 : 3;
                                try
                                {
                                    datastore.Add(entries[0], ds);
                                    entryIDIndex.Add(entries[1], entries[0]);
                                }
                                catch (Exception) { }
                            }
                        }
                        else
                        {
                            valueType = value;
                        }
                        value = dsReader.ReadLine();
                    }
                    // The .ini file is deleted only after the save. If an error occurs, it is kept
                    // and the conversion runs again on the next start.
                    saveDataStore();
                    dsReader.Close();
                    File.Delete(dataStoreLocation.Replace(".ds", ".ini"));
                }
                catch (Exception e)
                {
                    dsReader.Close();
                    Global.HandleError(e);
                }
            }
        }

        /// <summary>
        /// Empties the data file in place if it exists. Errors are passed on to the caller.
        /// </summary>
        private void cleanupDatastore() 
        {
            try
            {
                if (File.Exists(dataStoreLocation))
                    File.WriteAllText(dataStoreLocation, string.Empty);
            }
            catch (Exception e) 
            {
                throw e;
            }
        }
        
        public void saveDataStore()
        {
            // StreamWriter overwrites the file, so the file always matches the current datastore
            // contents.
            StreamWriter writer = new StreamWriter(dataStoreLocation);

            foreach (AbstractDataStoreObject entry in datastore.Values)
            {
                writer.WriteLine(entry.ToString());
            }
            writer.Close();
        }
        public void saveDeletedStore()
        {
            StreamWriter writer = new StreamWriter(deletedStoreLocation);

            // Writes the dictionary's values, which equal its keys, so loadDeletedStore reads back
            // the same keys.
            foreach (String entry in deleted.Values)
            {
                writer.WriteLine(entry);
            }
            writer.Close();
        }
        /// <summary>
        /// Rebuilds both dictionaries from the data file and creates the file empty if it is
        /// missing. The type column is compared with Global's type constants, and a line whose type
        /// matches none of them is skipped.
        /// </summary>
        public void loadDataStore()
        {
            datastore = new Dictionary<string, AbstractDataStoreObject>();
            entryIDIndex = new Dictionary<string, string>();
            
            FileStream fileStream = null;
            if (!File.Exists(dataStoreLocation)) 
            {
                // When the file was just created, it is read through the same stream File.Create
                // returned, which is empty.
                fileStream = File.Create(dataStoreLocation);
            }

            StreamReader dsReader = null;
            if (fileStream == null)
            {
                dsReader = new StreamReader(dataStoreLocation);
            }
            else {
                dsReader = new StreamReader(fileStream);
            }
            
            try
            {
                String value = dsReader.ReadLine();
                while (value != null)
                {

                    String[] entries = value.Split(',');

                    // A line that throws (for example on a duplicate key or entry id) is logged and
                    // the read goes on with the next line.
                    try
                    {
                    // Lines with fewer than four columns are ignored without an error.
                    if (entries.Length >= 4)
                    {
                            AbstractDataStoreObject ds = new AbstractDataStoreObject();
                            ds.uniqueTCCode =  entries[1];
                            ds.outlookEntryID = entries[2];
                            ds.dataTime = entries[3];
                        if (entries[0] == Global.DS_MAIL_TYPE)
                            {
                                ds.dataType = int.Parse(Global.DS_MAIL_TYPE);
                                MailDataStoreObject mds = new MailDataStoreObject(ds);
                                // For mail lines the fourth column is the project key. The
                                // dataTime set above is not carried over by MailDataStoreObject's
                                // constructor.
                                mds.projectKey = entries[3];
                                mds.attachmentsOnly = entries.Length >= 5 && String.Equals(entries[4], "true", StringComparison.OrdinalIgnoreCase);
                                // The record is added before the index entry. If the entry id is
                                // already in the index, the record stays but its index entry is
                                // not added, and the exception is logged below.
                                datastore.Add(mds.uniqueTCCode, mds);
                                entryIDIndex.Add(mds.outlookEntryID, mds.uniqueTCCode);
                            }
                            else if (entries[0] == Global.DS_APPT_TYPE)
                            {
                                ds.dataType = int.Parse(Global.DS_APPT_TYPE);
                                AppointmentDataStoreObject ads = new AppointmentDataStoreObject(ds);
                                datastore.Add(ads.uniqueTCCode, ads);
                                // For appointments, a repeated entry id keeps the first key in the
                                // index instead of throwing, while the record itself is still
                                // stored.
                                if (!entryIDIndex.ContainsKey(ads.outlookEntryID))
                                {
                                    entryIDIndex.Add(ads.outlookEntryID, ads.uniqueTCCode);
                                }
                        }
                            else if (entries[0] == Global.DS_TASK_TYPE)
                            {
                                ds.dataType = int.Parse(Global.DS_TASK_TYPE);
                                TaskDataStoreObject tds = new TaskDataStoreObject(ds);
                                datastore.Add(tds.uniqueTCCode, tds);
                            entryIDIndex.Add(tds.outlookEntryID, tds.uniqueTCCode);

                        }
                    }
                    }
                    catch (Exception e)
                    {
                        Global.HandleError(e);
                    }

                    value = dsReader.ReadLine();
                    
                }
            }
            catch (Exception e)
            {
                Global.HandleError(e);
            }

            // The create stream and the reader are both closed after the read, whether or not an
            // error was logged.
            if (fileStream!=null)
                fileStream.Close();

            dsReader.Close();
        }

        /// <summary>
        /// Adding a key that is already present throws before the file is saved. Each successful
        /// call rewrites the whole deleted file.
        /// </summary>
        public void storeDeletedKey(String uniqueKey)
        {
            deleted.Add(uniqueKey, uniqueKey);
            saveDeletedStore();
        }

        /// <summary>
        /// A null key makes ContainsKey throw; the exception is swallowed, so the result is false.
        /// </summary>
        public bool isDeleted(String uniqueKey)
        {
            bool returnValue = false;

            try
            {
                returnValue = deleted.ContainsKey(uniqueKey);
            }
            catch { }
            return returnValue;


        }
        /// <summary>
        /// Reads deletedStoreLocation, creating it when missing, with each whole line taken as a key.
        /// </summary>
        public void loadDeletedStore()
        {
            deleted = new Dictionary<string, string>();
            StreamReader delReader = new StreamReader(File.Open(deletedStoreLocation, FileMode.OpenOrCreate));

            try
            {
                String value = delReader.ReadLine();
                while (value != null)
                {
                    // A repeated line throws, which stops the read. Keys read before it stay
                    // loaded and later lines are ignored.
                    deleted.Add(value, value);
                    value = delReader.ReadLine();
                }
            }
            catch (Exception e)
            {
                Global.HandleError(e);
            }
            delReader.Close();
        }

        /// <summary>
        /// The first call builds the store with OfficeServiceImpl's instance, converting and
        /// loading the files. Later calls return that same object.
        /// </summary>
        public static TCDataStore getInstance()
        {
            if (local == null)
                local = new TCDataStore(OfficeServiceImpl.GetInstance());
            return local;
        }

        /// <summary>
        /// TryGetValue leaves ds null when the key is missing, so callers receive null in that
        /// case.
        /// </summary>
        private AbstractDataStoreObject getDataObject(String uniqueKey)
        {
            AbstractDataStoreObject ds = null;
            datastore.TryGetValue(uniqueKey, out ds);
            return ds;
        }
        /// <summary>
        /// First drops every index entry that points at the record's key. Each removal also removes
        /// the record under that key and rewrites the file. It then maps the new entry id unless
        /// that id is already mapped to another key, in which case the existing mapping is kept.
        /// For example, with index {E1→K, E2→K}, writing K with E3 removes E1 and E2 and then adds
        /// E3→K.
        /// </summary>
        private void writeValue(AbstractDataStoreObject dsObject)
        {
            bool entriesLeft = true;

            while (entriesLeft)
            {
                String entryKey = entryIDIndex.FirstOrDefault(x => x.Value == dsObject.uniqueTCCode).Key;

                if (!String.IsNullOrEmpty(entryKey))
                {
                    removeDatastoreEntryId(entryKey, dsObject.uniqueTCCode);
                }
                else
                {
                    entriesLeft = false;
                    if (!entryIDIndex.ContainsKey(dsObject.outlookEntryID))
                    {
                        entryIDIndex.Add(dsObject.outlookEntryID, dsObject.uniqueTCCode);
                    }
                }

            }

            // Add throws if a record with this key is still present. The loop above and the write
            // methods' own removal clear it first.
            datastore.Add(dsObject.uniqueTCCode, dsObject);
            saveDataStore();
            
        }
        private AbstractDataStoreObject readValue(String uniqueKey)
        {
            AbstractDataStoreObject ds = null;
            datastore.TryGetValue(uniqueKey, out ds);
            return ds;
        }
        /// <summary>
        /// Forward lookup from an entry id to its key. Returns null when the id is not in the
        /// index.
        /// </summary>
        public String readEntryIDIndex(String entryID)
        {
            String value = null;
            entryIDIndex.TryGetValue(entryID, out value);
            return value;
        }
        /// <summary>
        /// Reverse lookup by linear scan. With no match, FirstOrDefault returns a default pair
        /// whose Key is null. With several matches, the first in enumeration order is returned.
        /// </summary>
        public string readUniqueKeyIndex(String uniqueKey){
            return entryIDIndex.FirstOrDefault(x => x.Value == uniqueKey).Key;
        }

        /// <summary>
        /// Removes the record keyed by the second argument and the index entry keyed by the first,
        /// skipping whichever argument is null. It then empties and rewrites the data file; any
        /// exception goes to the caller.
        /// </summary>
        public void removeDatastoreEntryId(String entryID, String appointmentId)
        {
            try
            {
                if (appointmentId != null)
                {
                    datastore.Remove(appointmentId);
                }
                if (entryID != null)
                {
                    entryIDIndex.Remove(entryID);
                }
                cleanupDatastore();
                saveDataStore();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// An existing record is removed together with the index entry for the new entryID. The old
        /// entry id's index entry is removed inside writeValue. For example, K stored with E1 and
        /// rewritten with E2 ends as a single record K→E2 and index E2→K.
        /// </summary>
        public void writeSharedCalendarValue(String uniqueKey, String entryID, String startDate)
        {
            AbstractDataStoreObject dataObject = getDataObject(uniqueKey);
            AppointmentDataStoreObject DSObject = null;
            if (dataObject == null)
            {
                DSObject = new AppointmentDataStoreObject();
            }
            else
            {
                datastore.Remove(uniqueKey);
                entryIDIndex.Remove(entryID);
                DSObject = new AppointmentDataStoreObject(dataObject);
            }
            DSObject.dataType = 2;
            DSObject.uniqueTCCode = uniqueKey;
            DSObject.outlookEntryID = entryID;
            DSObject.dataTime = startDate;
            writeValue(DSObject);
        }
        /// <summary>
        /// Never returns null: a missing key gives an empty record with null fields.
        /// </summary>
        public AppointmentDataStoreObject readSharedCalendarValue(String uniqueKey)
        {
            AppointmentDataStoreObject returnObject = new AppointmentDataStoreObject();
            AbstractDataStoreObject dataObject = readValue(uniqueKey);
            if (dataObject != null)
            {
                returnObject = new AppointmentDataStoreObject(dataObject);
            }
            return returnObject;
        }

        /// <summary>
        /// Same steps as writeSharedCalendarValue, but stores a task record of type 3.
        /// </summary>
        public void writeSharedTaskValue(String uniqueKey, String entryID, String startDate)
        {
            AbstractDataStoreObject dataObject = getDataObject(uniqueKey);
            TaskDataStoreObject DSObject = null;
            if (dataObject == null)
            {
                DSObject = new TaskDataStoreObject();
            }
            else
            {
                datastore.Remove(uniqueKey);
                entryIDIndex.Remove(entryID);
                DSObject = new TaskDataStoreObject(dataObject);
            }
            DSObject.dataType = 3;
            DSObject.uniqueTCCode = uniqueKey;
            DSObject.outlookEntryID = entryID;
            DSObject.dataTime = startDate;
            writeValue(DSObject);
        }
        public TaskDataStoreObject readSharedTaskValue(String uniqueKey)
        {
            TaskDataStoreObject returnObject = new TaskDataStoreObject();
            AbstractDataStoreObject dataObject = readValue(uniqueKey);
            if (dataObject != null)
            {
                returnObject = new TaskDataStoreObject(dataObject);
            }
            return returnObject;
        }

        /// <summary>
        /// Same steps as the calendar and task writers, with type 1. dataTime is not set, and
        /// ToString writes projectKey and the attachments flag in its place.
        /// </summary>
        public void writeSharedMailValue(String uniqueKey, String entryID, String projectKey, bool attachOnly)
        {
            AbstractDataStoreObject dataObject = getDataObject(uniqueKey);
            MailDataStoreObject DSObject = null;
            if (dataObject == null)
            {
                DSObject = new MailDataStoreObject();
            }
            else 
            {
                datastore.Remove(uniqueKey);
                entryIDIndex.Remove(entryID);
                DSObject = new MailDataStoreObject(dataObject);
            }
            DSObject.dataType = 1;
            DSObject.uniqueTCCode = uniqueKey;
            DSObject.outlookEntryID = entryID;
            DSObject.projectKey = projectKey;
            DSObject.attachmentsOnly = attachOnly;
            writeValue(DSObject);
        }
        /// <summary>
        /// The stored record is cast, not copied, so a record of another type under this key makes
        /// the cast throw.
        /// </summary>
        public MailDataStoreObject readSharedMailValue(String uniqueKey)
        {
            MailDataStoreObject returnObject = new MailDataStoreObject();
            AbstractDataStoreObject dataObject = readValue(uniqueKey);
            if (dataObject != null)
            {
                returnObject = (MailDataStoreObject) dataObject;
            }
            return returnObject;
        }

        /// <summary>
        /// Builds a comma-separated list of task keys whose date in dataTime falls on or after
        /// today shifted by Global.DAYSBACK days. Records with an empty dataTime are skipped. A
        /// date that cannot be parsed (DateTime.Parse uses the current culture) stops the scan with
        /// an exception naming the key.
        /// </summary>
        public String getTaskIds()
        {
            String returnValues = "";
            foreach (AbstractDataStoreObject entry in datastore.Values)
            {
                try
                {
                    if (entry is TaskDataStoreObject)
                    {
                        DateTime dt = DateTime.Now;
                        if (!String.IsNullOrEmpty(entry.dataTime))
                        {
                            dt = dt.AddDays(Global.DAYSBACK);
                            DateTime date1 = dt.Date;
                            DateTime date2 = DateTime.Parse(entry.dataTime);
                            if (date1 <= date2.Date)
                            {
                                returnValues = String.IsNullOrEmpty(returnValues) ? entry.uniqueTCCode : returnValues + "," + entry.uniqueTCCode;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Error with object: " + entry.uniqueTCCode + " while getting Task ids to validate.", e);
                }
            }

            return returnValues;
        }

        /// <summary>
        /// Same rule as getTaskIds applied to appointment records. Records written through
        /// writeGlobalAppmntEntryId have an empty dataTime and are never listed.
        /// </summary>
        public String getAppointmentIds()
        {
            String returnValues = "";
            foreach (AbstractDataStoreObject entry in datastore.Values)
            {
                try
                {

                    if (entry is AppointmentDataStoreObject)
                    {
                        DateTime dt = DateTime.Now;
                        if (!String.IsNullOrEmpty(entry.dataTime))
                        {
                            dt = dt.AddDays(Global.DAYSBACK);
                            DateTime date1 = dt.Date;
                            DateTime date2 = DateTime.Parse(entry.dataTime);
                            if (date1 <= date2.Date)
                            {
                                returnValues = String.IsNullOrEmpty(returnValues) ? entry.uniqueTCCode : returnValues + "," + entry.uniqueTCCode;
                            }
                        }
                    }
                }
                catch (Exception e) 
                {
                    throw new Exception("Error with object: " + entry.uniqueTCCode + " while getting Appointments ids to validate.", e);
                }
                
            }
            return returnValues;
        }

        /// <summary>
        /// Stores a calendar record for the id with the global appointment id as its entry id and
        /// an empty start date.
        /// </summary>
        public void writeGlobalAppmntEntryId(String id, String globalAppmntId)
        {
            this.writeSharedCalendarValue(id, globalAppmntId, "");
        }
    }
}
