/*
 * Runs a side pane in Outlook for an open task or appointment and links that item to a record held
 * by an office service. When the pane is shown and the add-in is Ready, a background worker polls
 * for the active inspector and captures its current item. On completion, the item's EntryID is
 * looked up in the data store index to find a linked record id. If one is found, the record, its
 * parent matter or entity, its activity and its types are fetched and shown; if not, a creationKey
 * is kept so Share can start a data item. The link labels open modal pickers, write the choice
 * into the data item and cache it as a pending edit under the EntryID or the creationKey. Hiding
 * the pane moves an edit from a temporary key to the saved EntryID and releases the COM item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.OL;
using SolsaRio;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;
using Galsator.Common.Rest.Service;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SolsaRio
{
    /// <summary>
    /// The fields are state shared by the worker, its completion handler and the click handlers.
    /// selectionMode decides which data item, task or appointment, the handlers work on, and it
    /// stays NO_MODE until a load finds a task or appointment.
    /// </summary>
    public class frmDetailsFlat : ADXOlForm
    {
        /// <summary>
        /// Modes are compared with selectionMode and passed to the category picker, so they must
        /// match the values that picker expects.
        /// </summary>
        private const int NO_MODE = 0;
        internal const int APPOINTMENT_MODE = 1;
        internal const int TASK_MODE = 10;
        internal const int MAIL_MODE = 30;

        /// <summary>
        /// Created once in the constructor and reused on each show, which lets IsBusy keep two
        /// loads from overlapping.
        /// </summary>
        private BackgroundWorker FormLoader = null;
        private IOfficeService officeService;
        /// <summary>
        /// Set on the worker thread; its hash code becomes the creationKey for an item that has no
        /// EntryID yet.
        /// </summary>
        private Outlook.Inspector currentInspector = null;
        private Outlook.TaskItem taskItem = null;
        private Outlook.AppointmentItem apptItem = null;

        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.LinkLabel lblActivity;
        private System.Windows.Forms.Button cbShare;
        private System.Windows.Forms.Label lblShareStatus;
        private System.Windows.Forms.Panel updatesPanel;
        private System.Windows.Forms.LinkLabel lblProjectName;
        private System.Windows.Forms.Label lblProjectSelected;
        private System.Windows.Forms.CheckBox chkAttachOnly;
        private System.Windows.Forms.LinkLabel lblCategory;
        private System.Windows.Forms.Label lbDelete;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Linked record id read from the data store index; null or empty means the item is not
        /// shared.
        /// </summary>
        private string itemId = null;
        private string entryID = null;
        private int selectionMode = NO_MODE;

        /// <summary>
        /// The inspector's item captured by the worker; null when no inspector appeared while
        /// polling, and every handler checks it before acting.
        /// </summary>
        private object currentItem = null;
        Task task = null;
        Appointment appt = null;
        private MailDataItem mailDataItem = null;
        private TaskDataItem taskDataItem = null;
        private AppointmentDataItem appointmentDataItem = null;
        private bool projectSelected = false;

        /// <summary>
        /// Cache key for pending edits of an unshared item: its EntryID if saved, otherwise the
        /// inspector's hash code as text.
        /// </summary>
        private string creationKey = null;

        /// <summary>
        /// Each entry pairs a type with a flag that is true only for the first type listed.
        /// </summary>
        private List<SelectedType> selectedCategories = null;
        private Activity selectedActivity = null;

        /// <summary>
        /// Uses the shared service instance; the second constructor accepts another IOfficeService.
        /// </summary>
        public frmDetailsFlat()
            :this(OfficeServiceImpl.GetInstance()){}

        /// <summary>
        /// The Share controls stay hidden and disabled until a load completes, because the item is
        /// not known before then.
        /// </summary>
        public frmDetailsFlat(IOfficeService officeService)
        {
            this.officeService = officeService;
            InitializeComponent();
            // handled in background... shortcomings of the add-in express implementation
            this.cbShare.Enabled = false;
            this.cbShare.Visible = false;
            this.lblShareStatus.Visible = false;
            this.FormLoader = new BackgroundWorker();
            this.FormLoader.DoWork += new DoWorkEventHandler(this.FormLoader_DoWork);
            this.FormLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.FormLoader_RunWorkerCompleted);
        }

        // must be in OL thread
        // dialogs are called from this method worker thread
        private void FormLoader_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // If the worker found no item, nothing changes and the Share controls stay hidden.
            if (currentItem != null)
            {
                this.cbShare.Enabled = true;
                this.cbShare.Visible = true;
                this.lblShareStatus.Visible = true;
                // The attach-only box is shown here, and showUpdatesPanel hides it again once the
                // item proves to be shared.
                this.lblCategory.Visible = false;
                this.chkAttachOnly.Visible = true;

                if (currentItem is Outlook.TaskItem)
                {
                    selectionMode = TASK_MODE;

                    taskItem = (Outlook.TaskItem)currentItem;
                    // A null EntryID becomes "" so the checks below can use string comparison; an
                    // item that was never saved has no EntryID.
                    entryID = this.taskItem.EntryID != null ? this.taskItem.EntryID : "";

                    if ("" != entryID)
                        itemId = TCDataStore.getInstance().readEntryIDIndex(entryID);

                    // A non-empty id from the index means the task is already linked, so the
                    // status names the system and the update links appear.
                    if (null != itemId && 0 < itemId.Length)
                    {
                        this.lblShareStatus.Text = "Shared with " + (officeService.GetSettings().SystemName ?? "System");
                        showUpdatesPanel(true);
                    }
                    else
                    {
                        // Example: a new, unsaved task gives entryID "" and itemId null, so the
                        // key is the inspector hash, such as "48273911"; a saved but unlinked task
                        // uses its EntryID. Either way the method returns with no data item, so
                        // only Share is offered.
                        if ("" == entryID && null == itemId)
                        {
                            creationKey = currentInspector.GetHashCode().ToString();
                        }
                        else if ("" != entryID && null == itemId)
                        {
                            creationKey = entryID;
                        }
                        return;
                    }

                    // The rest of this branch runs only for a linked task.
                    task = officeService.GetTask(itemId);
                    // A null result means the service no longer returns the record, so the pane
                    // shows the removal notice instead of details.
                    if (task == null)
                    {
                        // With no task record there is no data item for the activity link to set.
                        lblActivity.Visible = false;
                        lblCategory.Text = "";
                        lbDelete.Text = "This event is no longer available. Check the source application to verify if the event has been deleted or you are no longer an invitee.";
                    }
                    else
                    {
                        // The data item is keyed by the linked id from the index and takes the
                        // record's version as an int.
                        taskDataItem = new TaskDataItem(TCDataStore.getInstance().readEntryIDIndex(entryID), Convert.ToInt32(task.Version.Value));
                        taskDataItem.Task = task;

                        // set parent value
                        if (task.MatterId != null)
                        {
                            Matter parent = officeService.GetMatter(task.MatterId);
                            if (parent != null)
                            {
                                lblProjectName.Text = parent.Name;
                            }
                        }
                        else if (task.EntityId != null)
                        {
                            Entity parent = officeService.GetEntity(task.EntityId);
                            if (parent != null)
                            {
                                lblProjectName.Text = parent.Name;
                            }
                        }

                        // Set activity field
                        if (task.ActivityId != null)
                        {
                            Activity activity = officeService.GetTaskActivity(task.ActivityId);
                            if (activity != null)
                            {
                                lblActivity.Text = activity.Description;
                            }
                        }

                        // Builds the label from the type descriptions. Example: types A then B
                        // give "A; B", and only A gets the flag set to true.
                        selectedCategories = new List<SelectedType>();
                        bool first = true;
                        foreach (string typeId in task.Types)
                        {
                            TaskType taskType = officeService.GetTaskType(typeId);

                            if (first)
                                lblCategory.Text = taskType.Description;
                            else
                                lblCategory.Text += "; " + taskType.Description;

                            selectedCategories.Add(new SelectedType(taskType, first));
                            first = false;
                        }

                        // set task type understanding there may be more than one in rest response
                        List<TaskType> types = new List<TaskType>();
                        foreach (String typeId in task.Types)
                        {
                            types.Add(officeService.GetTaskType(typeId));
                        }

                        taskDataItem.Types = types;
                    }
                }
                else if (currentItem is Outlook.AppointmentItem)
                {
                    // Follows the task path, with the same creationKey rules and the same early
                    // return for unlinked items.
                    selectionMode = APPOINTMENT_MODE;

                    apptItem = (Outlook.AppointmentItem)currentItem;
                    entryID = this.apptItem.EntryID != null ? this.apptItem.EntryID : "" ;

                    if ("" != entryID)
                        itemId = TCDataStore.getInstance().readEntryIDIndex(entryID);

                    if (null != itemId && 0 < itemId.Length)
                    {
                        showUpdatesPanel(true);
                        this.lblShareStatus.Text = "Shared with " + (officeService.GetSettings().SystemName ?? "System");
                    }
                    else
                    {
                        if ("" == entryID && null == itemId)
                        {
                            creationKey = currentInspector.GetHashCode().ToString();
                        }
                        else if ("" != entryID && null == itemId)
                        {
                            creationKey = entryID;
                        }
                        return;
                    }

                    if (!this.isValidId(itemId))
                    {
                        return;
                    }

                    appt = officeService.GetAppointment(itemId);
                    if (appt == null)
                    {
                        lblCategory.Text = "";
                        lbDelete.Text = "This event is no longer available. Check the source application to verify if the event has been deleted or you are no longer an invitee.";
                    }
                    else
                    {
                        // Unlike the task path, the version is fixed at 0, and the types, matter
                        // and entity are copied onto the data item here.
                        appointmentDataItem = new AppointmentDataItem(TCDataStore.getInstance().readEntryIDIndex(entryID), 0);
                        appointmentDataItem.appointment = appt;
                        // set appointment types after retrieving the appointment
                        List<AppointmentType> types = new List<AppointmentType>();
                        foreach (string typeId in appt.Types)
                        {
                            types.Add(officeService.GetAppointmentType(typeId));
                        }
                        appointmentDataItem.Types = types;

                        // set parent value
                        if (appt.MatterId != null)
                        {
                            appointmentDataItem.MatterId = appt.MatterId;
                            Matter parent = officeService.GetMatter(appt.MatterId);
                            if (parent != null)
                            {
                                lblProjectName.Text = parent.Name;
                            }
                        }
                        else if (appt.EntityId != null)
                        {
                            appointmentDataItem.EntityId = appt.EntityId;
                            Entity parent = officeService.GetEntity(appt.EntityId);
                            if (parent != null)
                            {
                                lblProjectName.Text = parent.Name;
                            }
                        }

                        // Same label building as for tasks: "A; B", with the first type flagged.
                        selectedCategories = new List<SelectedType>();
                        bool first = true;
                        foreach (string typeId in appt.Types)
                        {
                            AppointmentType apptype = officeService.GetAppointmentType(typeId);

                            if (first)
                                lblCategory.Text = apptype.Description;
                            else
                                lblCategory.Text += "; " + apptype.Description;

                            selectedCategories.Add(new SelectedType(apptype, first));
                            first = false;
                        }

                        // Appointments have no activity, so that link is hidden.
                        lblActivity.Visible = false;
                    }
                }
            }
        }

        //IMPORTANT: Don't work with Outlook UI elements from the FormLoader_DoWork !!!
        //IMPORTANT: Don't work with Outlook UI elements from the FormLoader_DoWork !!!
        //IMPORTANT: Don't work with Outlook UI elements from the FormLoader_DoWork !!!
        private void FormLoader_DoWork(Object sender, DoWorkEventArgs e)
        {
            // Polls up to 10 more times, 500 ms apart, giving at most 11 calls over about 5
            // seconds. If no inspector appears, currentItem is null and the completion handler
            // does nothing.
            currentInspector = Integration.GetInstance().application.ActiveInspector();
            int count = 0;
            while (null == currentInspector && count < 10)
            {
                System.Threading.Thread.Sleep(500);
                currentInspector = Integration.GetInstance().application.ActiveInspector();
                count++;
            }

            if (null != currentInspector)
            {
                currentItem = currentInspector.CurrentItem;
            }
            else
            {
                currentItem = null;
            }
        }

        /// <summary>
        /// Sets the pane title from the configured system name, falling back to "System" when the
        /// name is null.
        /// </summary>
        private void applyBranding()
        {
            String systemName = officeService.GetSettings().SystemName ?? "System";

            this.Text = systemName + " Information";
        }

        private void frmDetailsFlat_ADXAfterFormHide(object sender, ADXAfterFormHideEventArgs e)
        {
            // When the pane closes, edits cached under a temporary creationKey are moved to the
            // EntryID the item received on save. If the item was never saved, the temporary entry
            // is dropped and not re-added. A saved item's creationKey is its EntryID already, and
            // its pending edit stays as it is (this pane's data item is null unless shared here).
            if (currentItem is Outlook.TaskItem)
            {
                // Runs only when the key differs from the current EntryID, meaning the item was
                // unsaved when the pane loaded. The old entry is removed before any re-add, so the
                // edit never sits under both keys.
                if (null != creationKey && creationKey != taskItem.EntryID)
                {
                    if (null != Manager.CacheManager.getInstance().getTaskEdit(creationKey))
                    {
                        Manager.CacheManager.getInstance().removeTaskEdit(creationKey);
                        if (false == String.IsNullOrEmpty(taskItem.EntryID))
                        {
                            Manager.CacheManager.getInstance().addTaskEdit(taskItem.EntryID, taskDataItem);
                        }
                    }
                }
            } 
            else if (currentItem is Outlook.AppointmentItem)
            {
                if (null != creationKey && creationKey != apptItem.EntryID)
                {
                    if (null != Manager.CacheManager.getInstance().getAppointmentEdit(creationKey))
                    {
                        Manager.CacheManager.getInstance().removeAppointmentEdit(creationKey);
                        if (false == String.IsNullOrEmpty(apptItem.EntryID))
                        {
                            Manager.CacheManager.getInstance().addAppointmentEdit(apptItem.EntryID, appointmentDataItem);
                        }
                    }
                }
            }

            // The COM release and the removal of the session documents folder happen only while
            // the add-in is Ready. Errors from the delete go to Global.HandleError, so hiding the
            // pane does not throw.
            if (Global.AddInState == Global.AddinState.Ready)
            {
                if (null != currentItem)
                {
                    // Releases the COM reference that the worker took from the inspector.
                    if (Marshal.IsComObject(currentItem)) Marshal.ReleaseComObject(currentItem);
                }

                try
                {
                    if (System.IO.Directory.Exists(Global.WorkingPath + "Session Documents\\"))
                        System.IO.Directory.Delete(Global.WorkingPath + "Session Documents\\", true);
                }
                catch (Exception ex)
                {
                    Global.HandleError(ex);
                }
            }

        }

        /// <summary>
        /// Share is re-enabled or disabled by add-in state each time an inspector activates.
        /// </summary>
        private void FrmDetailsFlat_ADXInspectorActivate(object sender, ADXInspectorActivateEventArgs args)
        {
            cbShare.Enabled = Global.AddInState == Global.AddinState.Ready;
        }

        private void frmDetailsFlat_ADXAfterFormShow()
        {
            if (Global.AddInState == Global.AddinState.Ready)
            {
                applyBranding();
                // Clears any removal notice left from the item shown before.
                lbDelete.Text = "";
                // Loading starts only when the add-in is Ready. The worker cannot run twice at
                // once, so a show while the last load still polls leaves that load to finish.
                if (!this.FormLoader.IsBusy)
                    this.FormLoader.RunWorkerAsync();
            }
            else
            {
                this.cbShare.Enabled = false;
            }
        }

        /// <summary>
        /// The picker returns a matter or an entity, and a matter wins when both are set. With a
        /// data item, the choice is cached under the EntryID once the item is saved, or under
        /// creationKey before that. Without a data item (not shared), nothing is cached but the
        /// label still shows the choice.
        /// </summary>
        private void lblProjectName_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            frmProjectSelect frm = new frmProjectSelect();

            // Set form location
            Point formLocation = new System.Drawing.Point(Cursor.Position.X, Cursor.Position.Y);
            frm.Location = formLocation;

            // Show dialog modal
            frm.ShowDialog();

            if (null != frm.selectedMatter)
            {
                if (null != currentItem)
                {
                    if (TASK_MODE == selectionMode)
                    {
                        // A saved item's edit is cached under its EntryID, and the Subject is
                        // assigned to itself so Outlook counts the item as changed.
                        if (null != taskDataItem && null != taskItem.EntryID)
                        {
                            taskDataItem.MatterId = frm.selectedMatter.Id;
                            Manager.CacheManager.getInstance().addTaskEdit(taskItem.EntryID, taskDataItem);
                            taskItem.Subject = taskItem.Subject; // force dirty
                        }
                        else if(null != taskDataItem)
                        {
                            taskDataItem.MatterId = frm.selectedMatter.Id;
                            Manager.CacheManager.getInstance().addTaskEdit(creationKey, taskDataItem);
                        }
                    }
                    else if (APPOINTMENT_MODE == selectionMode)
                    {
                        if (null != appointmentDataItem && null != apptItem.EntryID)
                        {
                            appointmentDataItem.MatterId = frm.selectedMatter.Id;
                            Manager.CacheManager.getInstance().addAppointmentEdit(apptItem.EntryID, appointmentDataItem);
                            apptItem.Subject = apptItem.Subject;  // force dirty
                        }
                        else if (null != appointmentDataItem)
                        {
                            appointmentDataItem.MatterId = frm.selectedMatter.Id;
                            Manager.CacheManager.getInstance().addAppointmentEdit(creationKey, appointmentDataItem);
                        }
                    }

                    lblProjectName.Text = frm.selectedMatter.Name;
                }
            }
            else if (null != frm.selectedEntity)
            {
                if (null != currentItem)
                {
                    if (TASK_MODE == selectionMode)
                    {
                        if (null != taskDataItem && null != taskItem.EntryID)
                        {
                            taskDataItem.EntityId = frm.selectedEntity.Id;
                            Manager.CacheManager.getInstance().addTaskEdit(taskItem.EntryID, taskDataItem);
                            taskItem.Subject = taskItem.Subject; // force dirty
                        }
                        else if (null != taskDataItem)
                        {
                            taskDataItem.EntityId = frm.selectedEntity.Id;
                            Manager.CacheManager.getInstance().addTaskEdit(creationKey, taskDataItem);
                        }
                    }
                    else if (APPOINTMENT_MODE == selectionMode)
                    {
                        if (null != appointmentDataItem && null != apptItem.EntryID)
                        {
                            // this should not happen as entities don't have appointments
                            appointmentDataItem.EntityId = frm.selectedEntity.Id;
                            Manager.CacheManager.getInstance().addAppointmentEdit(apptItem.EntryID, appointmentDataItem);
                            apptItem.Subject = apptItem.Subject;  // force dirty
                        }
                        else if (null != appointmentDataItem)
                        {
                            
                            appointmentDataItem.EntityId = frm.selectedEntity.Id;
                            Manager.CacheManager.getInstance().addAppointmentEdit(creationKey, appointmentDataItem);
                        }
                    }

                    lblProjectName.Text = frm.selectedEntity.Name;
                }
            }
        }

        /// <summary>
        /// Passes the current selections and the mode to the picker. A cancel, or an empty or null
        /// result, leaves the selection, label and data item as they were.
        /// </summary>
        private void lblCategory_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            List<SelectedType> previousSelections = selectedCategories;

            frmCategorySelect frm = new frmCategorySelect(previousSelections, selectionMode, officeService);

            // Set form location
            Point formLocation = new System.Drawing.Point(Cursor.Position.X, Cursor.Position.Y);
            frm.Location = formLocation;

            // Show dialog modal
            frm.ShowDialog();

            if (!frm.isCancelled)
            {
                List<SelectedType> newSelections = frm.newSelections;
                String catstring = "";

                if (null != newSelections && 0 < newSelections.Count)
                {
                    selectedCategories = newSelections;
                    if (null != currentItem)
                    {

                        // Convert value back to string
                        List<AbstractType> typeObjects = new List<AbstractType>();
                        // Descriptions are joined here with ", ", while loading joins them with ";
                        // "; for example, A and B give "A, B".
                        foreach (SelectedType selectedType in newSelections)
                        {
                            if (0 < catstring.Length)
                                catstring += ", ";
                            catstring += selectedType.Type.Description;
                            typeObjects.Add(selectedType.Type);
                        }
                        lblCategory.Text = catstring;

                        // Only the types matching the mode's concrete type are kept, so a mixed
                        // list never reaches the data item.
                        if (TASK_MODE == selectionMode)
                        {
                            taskDataItem.Types = FilterTypes<TaskType>(typeObjects);
                            if (null == taskItem.EntryID)
                            {
                                Manager.CacheManager.getInstance().addTaskEdit(creationKey, taskDataItem);
                            }
                            else
                            {
                                Manager.CacheManager.getInstance().addTaskEdit(taskItem.EntryID, taskDataItem);
                                taskItem.Subject = taskItem.Subject; // force dirty
                            }
                        }
                        else if (APPOINTMENT_MODE == selectionMode)
                        {
                            appointmentDataItem.Types = FilterTypes<AppointmentType>(typeObjects);
                            if (null == apptItem.EntryID)
                            {
                                Manager.CacheManager.getInstance().addAppointmentEdit(creationKey, appointmentDataItem);
                            }
                            else
                            {
                                Manager.CacheManager.getInstance().addAppointmentEdit(apptItem.EntryID, appointmentDataItem);
                                apptItem.Subject = apptItem.Subject;  // force dirty
                            }

                        }
                        else if (MAIL_MODE == selectionMode)
                        {
                            mailDataItem.Types = FilterTypes<FileType>(typeObjects);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the items of type T in their original order. Example: [TaskType t1,
        /// AppointmentType a1] with T as TaskType gives [t1]; empty input gives an empty list.
        /// </summary>
        private List<T> FilterTypes<T>(List<AbstractType> types) where T : AbstractType
        {
            List<T> filtered = new List<T>();
            foreach (AbstractType abstractType in types)
            {
                if (abstractType is T)
                {
                    filtered.Add((T)abstractType);
                }
            }
            return filtered;
        }

        /// <summary>
        /// Opens the activity picker with the last choice preselected, then stores the new choice
        /// on the task data item.
        /// </summary>
        private void lblActivity_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Activity previousSelection = selectedActivity;

            frmActivitySelect frm = new frmActivitySelect(previousSelection, officeService);

            Point formLocation = new System.Drawing.Point(Cursor.Position.X, Cursor.Position.Y);
            frm.Location = formLocation;
            frm.ShowDialog();

            if (!frm.isCancelled)
            {
                Activity newSelection = frm.newSelection;
                selectedActivity = newSelection;
                if (null != currentItem)
                {
                    // Convert value back to string
                    lblActivity.Text = selectedActivity.Description;
                    taskDataItem.Activity = selectedActivity;
                    // The edit is cached under the EntryID, or under creationKey while the item
                    // has none; the item is marked changed only once saved.
                    Manager.CacheManager.getInstance().addTaskEdit(taskItem.EntryID ?? creationKey, taskDataItem);
                    if (null != taskItem.EntryID)
                        taskItem.Subject = taskItem.Subject; // force dirty
                }
            }
        }

        // call only when no shared
        private void shareButton_Click(object sender, EventArgs e)
        {
            if (MAIL_MODE == selectionMode)
            {
                showMailUpdatesPanel(true);
            }
            else
            {
                showUpdatesPanel(true);

                if (TASK_MODE == selectionMode)
                {
                    // A linked item already holds a data item, so this creates one only for an
                    // unlinked item, at version 0, cached under creationKey.
                    if ((null == taskItem || null == taskDataItem) && !String.IsNullOrEmpty(creationKey))
                    {
                        taskDataItem = new TaskDataItem(creationKey, 0);
                        Manager.CacheManager.getInstance().addTaskEdit(creationKey, taskDataItem);
                    }
                }
                else if (APPOINTMENT_MODE == selectionMode)
                {
                    if ((null == apptItem || null == appointmentDataItem) && !String.IsNullOrEmpty(creationKey))
                    {
                        appointmentDataItem = new AppointmentDataItem(creationKey, 0);
                        Manager.CacheManager.getInstance().addAppointmentEdit(creationKey, appointmentDataItem);
                    }
                }
            }
        }

        /// <summary>
        /// Reveals the project and category links and hides the attach-only box. The activity link
        /// shows only in task mode when the TasksActivitiesEnabled setting converts to true.
        /// Passing false disables the links; passing true does not re-enable them, and every call
        /// here passes true.
        /// </summary>
        private void showUpdatesPanel(bool enabled)
        {
            this.updatesPanel.Visible = true;
            this.lblProjectName.Visible = true;
            this.lblCategory.Visible = true;
            this.chkAttachOnly.Visible = false;
            if (TASK_MODE == selectionMode)
            {
                if (Convert.ToBoolean(officeService.GetSettings().TasksActivitiesEnabled))
                {
                    this.lblActivity.Visible = true;
                }
                else
                {
                    this.lblActivity.Visible = false;
                }
            }
            if (false == enabled)
            {
                this.lblProjectName.Enabled = false;
                this.lblCategory.Enabled = false;
                this.lblActivity.Enabled = false;
            }
        }

        /// <summary>
        /// Mail layout: the project link and attach-only box are shown while category and activity
        /// stay off. With updateable false, a static label replaces the project link and the box is
        /// disabled.
        /// </summary>
        private void showMailUpdatesPanel(bool updateable)
        {
            this.updatesPanel.Visible = true;
            this.lblProjectName.Visible = true;
            this.lblCategory.Visible = false;
            this.lblCategory.Enabled = false;
            this.lblActivity.Visible = false;
            this.lblActivity.Enabled = false;

            this.chkAttachOnly.Visible = true;

            if (!updateable)
            {
                this.lblProjectName.Visible = false;
                this.lblProjectSelected.Visible = true;
                this.lblCategory.Visible = false;
                this.lblActivity.Visible = false;
                this.chkAttachOnly.Enabled = false;
            }
        }

        /// <summary>
        /// Swaps the clickable project link for the static label.
        /// </summary>
        private void hideProjectSelector()
        {
            this.lblProjectName.Visible = false;
            this.lblProjectSelected.Visible = true;
        }

        /// <summary>
        /// Accepts any id that is non-null and non-empty.
        /// </summary>
        private bool isValidId(string id)
        {
            return id != null && id.Length > 0;
        }

        /// <summary>
        /// Disposes the designer components, which hold the image list, and then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The updates panel and its links start hidden, and the load and Share
        /// handlers reveal them. Link clicks, the Share click and the pane's show, hide and
        /// activate events are wired here, and the title set here is replaced by applyBranding on
        /// show.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDetailsFlat));
            this.mainPanel = new System.Windows.Forms.Panel();
            this.updatesPanel = new System.Windows.Forms.Panel();
            this.lblCategory = new System.Windows.Forms.LinkLabel();
            this.chkAttachOnly = new System.Windows.Forms.CheckBox();
            this.lblProjectSelected = new System.Windows.Forms.Label();
            this.lblProjectName = new System.Windows.Forms.LinkLabel();
            this.lblActivity = new System.Windows.Forms.LinkLabel();
            this.lblShareStatus = new System.Windows.Forms.Label();
            this.cbShare = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.lbDelete = new System.Windows.Forms.Label();
            this.mainPanel.SuspendLayout();
            this.updatesPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mainPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.mainPanel.BackColor = System.Drawing.Color.White;
            this.mainPanel.Controls.Add(this.lbDelete);
            this.mainPanel.Controls.Add(this.updatesPanel);
            this.mainPanel.Controls.Add(this.lblShareStatus);
            this.mainPanel.Controls.Add(this.cbShare);
            this.mainPanel.Location = new System.Drawing.Point(1, 1);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(481, 86);
            this.mainPanel.TabIndex = 11;
            // 
            // updatesPanel
            // 
            this.updatesPanel.AutoSize = true;
            this.updatesPanel.BackColor = System.Drawing.Color.DimGray;
            this.updatesPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.updatesPanel.Controls.Add(this.lblCategory);
            this.updatesPanel.Controls.Add(this.chkAttachOnly);
            this.updatesPanel.Controls.Add(this.lblProjectSelected);
            this.updatesPanel.Controls.Add(this.lblProjectName);
            this.updatesPanel.Controls.Add(this.lblActivity);
            this.updatesPanel.Location = new System.Drawing.Point(260, 11);
            this.updatesPanel.Name = "updatesPanel";
            this.updatesPanel.Size = new System.Drawing.Size(195, 62);
            this.updatesPanel.TabIndex = 32;
            this.updatesPanel.Visible = false;
            // 
            // lblCategory
            // 
            this.lblCategory.AutoSize = true;
            this.lblCategory.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblCategory.ForeColor = System.Drawing.Color.Gainsboro;
            this.lblCategory.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.lblCategory.LinkColor = System.Drawing.Color.Gainsboro;
            this.lblCategory.Location = new System.Drawing.Point(3, 25);
            this.lblCategory.Name = "lblCategory";
            this.lblCategory.Size = new System.Drawing.Size(0, 23);
            this.lblCategory.TabIndex = 33;
            this.lblCategory.TabStop = true;
            this.lblCategory.Text = "[Select Category]";
            this.lblCategory.Visible = false;
            this.lblCategory.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblCategory_LinkClicked);
            // 
            // chkAttachOnly
            // 
            this.chkAttachOnly.AutoSize = true;
            this.chkAttachOnly.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkAttachOnly.ForeColor = System.Drawing.Color.Gainsboro;
            this.chkAttachOnly.Location = new System.Drawing.Point(6, 23);
            this.chkAttachOnly.Name = "chkAttachOnly";
            this.chkAttachOnly.Size = new System.Drawing.Size(155, 19);
            this.chkAttachOnly.TabIndex = 32;
            this.chkAttachOnly.Text = "Share attachments only";
            this.chkAttachOnly.UseVisualStyleBackColor = true;
            this.chkAttachOnly.Visible = false;
            // 
            // lblProjectSelected
            // 
            this.lblProjectSelected.AutoSize = true;
            this.lblProjectSelected.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProjectSelected.ForeColor = System.Drawing.Color.Gainsboro;
            this.lblProjectSelected.Location = new System.Drawing.Point(3, 2);
            this.lblProjectSelected.Name = "lblProjectSelected";
            this.lblProjectSelected.Size = new System.Drawing.Size(114, 23);
            this.lblProjectSelected.TabIndex = 31;
            this.lblProjectSelected.Text = "Select Project";
            this.lblProjectSelected.Visible = false;
            // 
            // lblProjectName
            // 
            this.lblProjectName.AutoSize = true;
            this.lblProjectName.DisabledLinkColor = System.Drawing.Color.Teal;
            this.lblProjectName.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblProjectName.ForeColor = System.Drawing.Color.Teal;
            this.lblProjectName.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.lblProjectName.LinkColor = System.Drawing.Color.Gainsboro;
            this.lblProjectName.Location = new System.Drawing.Point(3, 2);
            this.lblProjectName.Name = "lblProjectName";
            this.lblProjectName.Size = new System.Drawing.Size(126, 23);
            this.lblProjectName.TabIndex = 28;
            this.lblProjectName.TabStop = true;
            this.lblProjectName.Text = "[Select Project]";
            this.lblProjectName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblProjectName.Visible = false;
            this.lblProjectName.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblProjectName_LinkClicked);
            // 
            // lblActivity
            // 
            this.lblActivity.AutoSize = true;
            this.lblActivity.DisabledLinkColor = System.Drawing.Color.Maroon;
            this.lblActivity.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblActivity.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblActivity.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.lblActivity.LinkColor = System.Drawing.Color.Gainsboro;
            this.lblActivity.Location = new System.Drawing.Point(3, 48);
            this.lblActivity.Name = "lblActivity";
            this.lblActivity.Size = new System.Drawing.Size(90, 15);
            this.lblActivity.TabIndex = 29;
            this.lblActivity.TabStop = true;
            this.lblActivity.Text = "[Select Activity]";
            this.lblActivity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblActivity.Visible = false;
            this.lblActivity.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblActivity_LinkClicked);
            // 
            // lblShareStatus
            // 
            this.lblShareStatus.AutoSize = true;
            this.lblShareStatus.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblShareStatus.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.lblShareStatus.Location = new System.Drawing.Point(41, 13);
            this.lblShareStatus.Name = "lblShareStatus";
            this.lblShareStatus.Size = new System.Drawing.Size(54, 23);
            this.lblShareStatus.TabIndex = 31;
            this.lblShareStatus.Text = "Share";
            // 
            // cbShare
            // 
            this.cbShare.FlatAppearance.BorderSize = 0;
            this.cbShare.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbShare.Image = global::SolsaRio.Properties.Resources.share;
            this.cbShare.Location = new System.Drawing.Point(3, 3);
            this.cbShare.Name = "cbShare";
            this.cbShare.Size = new System.Drawing.Size(39, 39);
            this.cbShare.TabIndex = 30;
            this.cbShare.TabStop = false;
            this.cbShare.UseVisualStyleBackColor = true;
            this.cbShare.Click += new System.EventHandler(this.shareButton_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "icon_users16.gif");
            // 
            // lbDelete
            // 
            this.lbDelete.AutoSize = true;
            this.lbDelete.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbDelete.Location = new System.Drawing.Point(7, 60);
            this.lbDelete.Name = "lbDelete";
            this.lbDelete.Size = new System.Drawing.Size(0, 14);
            this.lbDelete.TabIndex = 33;
            // 
            // frmDetailsFlat
            // 
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.ClientSize = new System.Drawing.Size(482, 88);
            this.Controls.Add(this.mainPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "frmDetailsFlat";
            this.Text = "TeamConnect Information";
            this.ADXInspectorActivate += new AddinExpress.OL.ADXOlForm.ADXInspectorActivateEventHandler(this.FrmDetailsFlat_ADXInspectorActivate);
            this.ADXAfterFormShow += new AddinExpress.OL.ADXOlForm.AfterFormShow_EventHandler(this.frmDetailsFlat_ADXAfterFormShow);
            this.ADXAfterFormHide += new AddinExpress.OL.ADXOlForm.ADXAfterFormHideEventHandler(this.frmDetailsFlat_ADXAfterFormHide);
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            this.updatesPanel.ResumeLayout(false);
            this.updatesPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
