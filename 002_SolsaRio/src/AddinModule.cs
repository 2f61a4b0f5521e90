/*
 * Runs an Outlook add-in that builds a ribbon tab and Outlook form regions, logs the user in to a
 * remote service, and keeps calendar, task and deleted-items folders wired to item-event handlers.
 * On AddinInitialize it configures log4net, trims old logs, fills in a default service URL and
 * starts the shared office service with server-error callbacks that run on the UI thread. Then it
 * either shows the settings dialog or runs login, initialize and a refresh. initialize reads the
 * server's feature flags, enables forms to match, creates the Integration and event wrappers, and
 * clears working folders. Folder wiring happens at AddinStartupComplete, or after a later first
 * login. Global.AddInState, the UserSettings access token, isInitialized and startupComplete
 * together decide which steps run.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using AddinExpress.MSO;
using AddinExpress.OL;
using log4net;
using log4net.Appender;
using log4net.Repository;
using log4net.Core;
using log4net.Config;
using Galsator.Common.UI;
using System.Web;
using Galsator.Common.Utility;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Exceptions;
using Galsator.Common.Rest.Service;
using Exception = System.Exception;

namespace SolsaRio {
	/// <summary>
	/// Add-in Express for Outlook - main add-in module
	/// </summary>
	[Guid("E9DBAB62-A5BA-4370-B075-D3F2025F9668"), ProgId("SolsaRio.AddinModule")]
	public class AddinModule : ADXAddinModule {
		/// <summary>
		/// Logger for this module; initialize uses it to record a failed settings fetch before it
		/// throws.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(AddinModule));
		/// <summary>
		/// Null until AddinInitialize assigns the shared OfficeServiceImpl instance. Every
		/// SettingsManager and dialog built here receives this same reference.
		/// </summary>
		IOfficeService officeService = null;
		//galsator outlook addin
		private ADXOlFormsManager formManager;
		/// <summary>
		/// The six form items get their panes and item types in InitializeComponent. initialize
		/// enables them from server feature flags, and HandleUnavailableService disables all six.
		/// </summary>
		private ADXOlFormsCollectionItem projectForm;
		private ADXOLSolutionModule calendarTasksSolution;
		private ADXOlFormsCollectionItem browserForm;
		private ADXContextMenu adxContextMenu1;
		private ADXCommandBarPopup adxCommandBarPopup1;
		private ADXOlFormsCollectionItem detailsFormTasks;
		private ADXOlFormsCollectionItem detailsFormAppts;
		private ADXOutlookAppEvents adxOutlookEvents;

		/// <summary>
		/// Created in initialize, so it stays null until initialize has run. The folder-wiring
		/// methods call ConnectTo on it and so depend on that order.
		/// </summary>
		private GalsatorItemEvents galsatorEvents;
		/// <summary>
		/// Created in initialize together with the task and deleted-items wrappers, and
		/// disconnected in AddinBeginShutdown.
		/// </summary>
		private CalendarItemEvents calendarItemEvents;
		private TaskItemEvents taskItemEvents;
		private ADXOlFormsCollectionItem projectTasksForm;
		private ADXOlFormsCollectionItem projectAppointmentsForm;
		private ADXRibbonTab adxRibbonTab1;
		private ADXRibbonGroup adxRibbonGroup1;
		private System.Windows.Forms.ImageList imageList1;
		private ADXRibbonButton settings;
		private ADXRibbonButton help;
		private ADXRibbonButton version;
		/// <summary>
		/// Filled from server settings in initialize, or from the cached name in
		/// HandleUnavailableService when it is still empty. ApplyBranding uses it as the ribbon tab
		/// caption.
		/// </summary>
		public string SystemName;
		private ADXRibbonGroup adxRibbonGroup2;
		private ADXRibbonButton refresh;
		private ADXRibbonGroup adxRibbonGroup3;
		private ADXRibbonButton auth;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Set to true only at the end of initialize, or by HandleAuthFailure in its proxy branch.
		/// It stops initialize from running twice, and it gates refreshProject after a login and
		/// the detector worker at start-up.
		/// </summary>
		private bool isInitialized = false;
		/// <summary>
		/// Set by AddinStartupComplete so that a login arriving later wires the folders itself
		/// instead of waiting for start-up.
		/// </summary>
		private bool startupComplete = false;
		/// <summary>
		/// Captured during AddinInitialize. OnUiThread compares against it and posts handler calls
		/// to it.
		/// </summary>
		private System.Threading.SynchronizationContext uiContext;

		/// <summary>
		/// Started once at initialization to wait for the file-transfer singleton before
		/// subscribing to its events.
		/// </summary>
		private System.ComponentModel.BackgroundWorker projectFormDetector;
		private DeletedItemsEvents deletedItemsEvents;

		/// <summary>
		/// Initializes a new instance of the AddinModule class. 
		/// </summary>
		public AddinModule() {
			// A failure while building components goes to Global.HandleError and is not rethrown,
			// so construction still completes.
			try {
				System.Windows.Forms.Application.EnableVisualStyles();
				this.InitializeComponent();
			} catch (Exception e) {
				Global.HandleError(e);
			}
		}

		#region Add-in Express Automatic Code

		///<summary>
		///Required by ADX Framework for Visual Studio Designer support
		///NOTE: The contents of this method may be automatically generated
		///using the ADX Visual Studio Automation library.  Modifications
		///to this routine may be overwritten!
		///</summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
			//
			// Form Management
			//
			this.formManager = new AddinExpress.OL.ADXOlFormsManager(this.components);
			this.projectForm = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
			this.browserForm = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
			this.detailsFormAppts = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
			this.detailsFormTasks = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
			this.projectTasksForm = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
			this.projectAppointmentsForm = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
			//
			// CalendarTasksSolution
			//
			this.calendarTasksSolution = new AddinExpress.MSO.ADXOLSolutionModule(this.components);
			//
			// adxContextMenu1
			//
			this.adxContextMenu1 = new AddinExpress.MSO.ADXContextMenu(this.components);
			// 
			// adxCommandBarPopup1
			// 
			this.adxCommandBarPopup1 = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
			// 
			// adxOutlookEvents
			// 
			this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
			// 
			// adxRibbonTab1
			// 

			this.adxRibbonTab1 = new AddinExpress.MSO.ADXRibbonTab(this.components);
			this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
			this.version = new AddinExpress.MSO.ADXRibbonButton(this.components);
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.help = new AddinExpress.MSO.ADXRibbonButton(this.components);
			this.settings = new AddinExpress.MSO.ADXRibbonButton(this.components);
			this.adxRibbonGroup2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
			this.refresh = new AddinExpress.MSO.ADXRibbonButton(this.components);
			this.adxRibbonGroup3 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
			this.auth = new AddinExpress.MSO.ADXRibbonButton(this.components);
			//
			// ADX Outlook forms
			//
			this.formManager.Items.Add(this.projectForm);
			this.formManager.Items.Add(this.browserForm);
			this.formManager.Items.Add(this.detailsFormAppts);
			this.formManager.Items.Add(this.detailsFormTasks);
			this.formManager.Items.Add(this.projectTasksForm);
			this.formManager.Items.Add(this.projectAppointmentsForm);
			this.formManager.SetOwner(this);

			this.projectForm.AlwaysShowHeader = true;
			this.projectForm.Cached = AddinExpress.OL.ADXOlCachingStrategy.OneInstanceForAllFolders;
			this.projectForm.ExplorerAllowedDropRegions = ((AddinExpress.OL.ADXOlExplorerAllowedDropRegions)(131071));
			this.projectForm.ExplorerItemTypes = ((AddinExpress.OL.ADXOlExplorerItemTypes)(17));
			this.projectForm.ExplorerLayout = ((AddinExpress.OL.ADXOlExplorerLayout)(203));
			this.projectForm.FormClassName = "frmProjects";
			this.projectForm.IsDragDropAllowed = true;

			this.browserForm.AlwaysShowHeader = true;
			this.browserForm.Cached = AddinExpress.OL.ADXOlCachingStrategy.OneInstanceForAllFolders;
			this.browserForm.Enabled = false;
			this.browserForm.ExplorerAllowedDropRegions = ((AddinExpress.OL.ADXOlExplorerAllowedDropRegions)(15));
			this.browserForm.ExplorerItemTypes = ((AddinExpress.OL.ADXOlExplorerItemTypes)(17));
			this.browserForm.ExplorerLayout = ((AddinExpress.OL.ADXOlExplorerLayout)(2));
			this.browserForm.FormClassName = "frmTeamConnect";
			this.browserForm.IsDragDropAllowed = true;

			this.detailsFormAppts.FormClassName = "frmDetailsFlat";
			this.detailsFormAppts.InspectorItemTypes = ((AddinExpress.OL.ADXOlInspectorItemTypes)(2));
			this.detailsFormAppts.InspectorLayout = ((AddinExpress.OL.ADXOlInspectorLayout)(1));

			this.detailsFormTasks.FormClassName = "frmDetailsFlat";
			this.detailsFormTasks.InspectorItemTypes = ((AddinExpress.OL.ADXOlInspectorItemTypes)(2048));
			this.detailsFormTasks.InspectorLayout = ((AddinExpress.OL.ADXOlInspectorLayout)(1));

			this.projectTasksForm.ExplorerItemTypes = ((AddinExpress.OL.ADXOlExplorerItemTypes)(2048));
			this.projectTasksForm.FormClassName = "frmProjectTasks";

			this.projectAppointmentsForm.ExplorerItemTypes = ((AddinExpress.OL.ADXOlExplorerItemTypes)(2));
			this.projectAppointmentsForm.FormClassName = "frmProjectAppointments";
			//
			// Outlook Solution module
			//
			this.calendarTasksSolution.FoldersScope = ((AddinExpress.MSO.ADXOLSolutionFoldersScope)(1));
			this.calendarTasksSolution.NavigationPanePosition = 1;

			// 
			// adxContextMenu1
			// 
			((AddinExpress.MSO.ADXCommandBar)(this.adxContextMenu1)).CommandBarTag = "746cdf09-dfa7-4de9-b562-df15cd0bec20";
			((AddinExpress.MSO.ADXCommandBar)(this.adxContextMenu1)).Controls.Add(((AddinExpress.MSO.ADXCommandBarControl)(this.adxCommandBarPopup1)));
			((AddinExpress.MSO.ADXCommandBar)(this.adxContextMenu1)).SupportedApps = ((AddinExpress.MSO.ADXOfficeHostApp)(0));
			((AddinExpress.MSO.ADXCommandBar)(this.adxContextMenu1)).Temporary = true;
			((AddinExpress.MSO.ADXCommandBar)(this.adxContextMenu1)).UpdateCounter = 12;
			// 
			// adxCommandBarPopup1
			// 
			((AddinExpress.MSO.ADXCommandBarControl)(this.adxCommandBarPopup1)).Caption = "Refresh";
			((AddinExpress.MSO.ADXCommandBarControl)(this.adxCommandBarPopup1)).ControlTag = "57866120-dca0-47b9-912a-6d3a84674b93";
			((AddinExpress.MSO.ADXCommandBarControl)(this.adxCommandBarPopup1)).OlExplorerItemTypes = ((AddinExpress.MSO.ADXOlExplorerItemTypes)(2));
			((AddinExpress.MSO.ADXCommandBarControl)(this.adxCommandBarPopup1)).OlInspectorItemTypes = ((AddinExpress.MSO.ADXOlInspectorItemTypes)(2));
			((AddinExpress.MSO.ADXCommandBarControl)(this.adxCommandBarPopup1)).Temporary = true;
			((AddinExpress.MSO.ADXCommandBarControl)(this.adxCommandBarPopup1)).UpdateCounter = 4;
			// 
			// adxOutlookEvents
			// 
			this.adxOutlookEvents.Quit += new System.EventHandler(this.adxOutlookEvents_Quit);
			// 
			// adxRibbonTab1
			// 
			this.adxRibbonTab1.Caption = "Galsator Office Link";
			this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup1);
			this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup2);
			this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup3);
			this.adxRibbonTab1.Id = "adxRibbonTab_1d5479755309414dac338f666e3e56b8";
			this.adxRibbonTab1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(16777216L));
			// 
			// adxRibbonGroup1
			// 
			this.adxRibbonGroup1.Caption = "Version";
			this.adxRibbonGroup1.Controls.Add(this.version);
			this.adxRibbonGroup1.Controls.Add(this.help);
			this.adxRibbonGroup1.Controls.Add(this.settings);
			this.adxRibbonGroup1.Id = "adxRibbonGroup_85ba055ab7cd41a4bf2b971dbbf702b6";
			this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.adxRibbonGroup1.Ribbons = ((AddinExpress.MSO.ADXRibbons)(16777216L));
			// 
			// version
			// 
			this.version.Caption = "Version";
			this.version.Id = "adxRibbonButton_d534f362e5aa4f73bba9d2dec0a1f1a7";
			this.version.Image = 2;
			this.version.ImageList = this.imageList1;
			this.version.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.version.Ribbons = ((AddinExpress.MSO.ADXRibbons)(16777216L));
			this.version.Size = ((AddinExpress.MSO.ADXRibbonXControlSize)(1));
			this.version.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.version_OnClick);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "settings.png");
			this.imageList1.Images.SetKeyName(1, "Help_Circle_Blue.png");
			this.imageList1.Images.SetKeyName(2, "Info_Box_Blue.png");
			this.imageList1.Images.SetKeyName(3, "Refresh_Box_Blue.png");
			this.imageList1.Images.SetKeyName(4, "login.png");
			this.imageList1.Images.SetKeyName(5, "logout.png");
			this.imageList1.Images.SetKeyName(6, "settings.png");
			this.imageList1.Images.SetKeyName(7, "help.png");
			// 
			// help
			// 
			this.help.Caption = "Help";
			this.help.Id = "adxRibbonButton_6b7df01461d74faab7c95ac5335e1a2a";
			this.help.Image = 7;
			this.help.ImageList = this.imageList1;
			this.help.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.help.Ribbons = ((AddinExpress.MSO.ADXRibbons)(16777216L));
			this.help.Size = ((AddinExpress.MSO.ADXRibbonXControlSize)(1));
			this.help.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.help_OnClick);
			// 
			// settings
			// 
			this.settings.Caption = "Settings";
			this.settings.Id = "adxRibbonButton_6b7df01461d74faab7c95ac5335e1aa2";
			this.settings.Image = 6;
			this.settings.ImageList = this.imageList1;
			this.settings.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.settings.Ribbons = ((AddinExpress.MSO.ADXRibbons)(16777216L));
			this.settings.Size = ((AddinExpress.MSO.ADXRibbonXControlSize)(1));
			this.settings.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.settings_OnClick);
			// 
			// adxRibbonGroup2
			// 
			this.adxRibbonGroup2.Caption = "Calendar";
			this.adxRibbonGroup2.Controls.Add(this.refresh);
			this.adxRibbonGroup2.Id = "adxRibbonGroup_70ff0f95cc9844c1860e3a38fee7b805";
			this.adxRibbonGroup2.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.adxRibbonGroup2.Ribbons = ((AddinExpress.MSO.ADXRibbons)(16777216L));
			// 
			// refresh
			// 
			this.refresh.Caption = "Refresh";
			this.refresh.Id = "adxRibbonButton_1f48cb9d97134327a9a0c3e70276efb8";
			this.refresh.Image = 3;
			this.refresh.ImageList = this.imageList1;
			this.refresh.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.refresh.Ribbons = ((AddinExpress.MSO.ADXRibbons)(16777216L));
			this.refresh.Size = ((AddinExpress.MSO.ADXRibbonXControlSize)(1));
			this.refresh.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.refresh_OnClick);
			// 
			// adxRibbonGroup3
			// 
			this.adxRibbonGroup3.Caption = "Authentication";
			this.adxRibbonGroup3.Controls.Add(this.auth);
			this.adxRibbonGroup3.Id = "adxRibbonGroup_fa1e03acd05c45428b35790461c819e4";
			this.adxRibbonGroup3.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.adxRibbonGroup3.Ribbons = ((AddinExpress.MSO.ADXRibbons)(16777216L));
			// 
			// auth
			// 
			this.auth.Caption = "Login";
			this.auth.Id = "adxRibbonButton_10635b35343945fb8ef73b7458924b83";
			this.auth.Image = 4;
			this.auth.ImageList = this.imageList1;
			this.auth.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.auth.Ribbons = ((AddinExpress.MSO.ADXRibbons)(16777216L));
			this.auth.Size = ((AddinExpress.MSO.ADXRibbonXControlSize)(1));
			this.auth.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.auth_OnClick);
			//
			// AddinModule
			//
			this.AddinName = "GalsatortOutlookAddIn";
			this.RegisterForAllUsers = true;
			this.SupportedApps = ((AddinExpress.MSO.ADXOfficeHostApp)(4));
			this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
			this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
			this.AddinBeginShutdown += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
		}
		#endregion

		///<summary>
		///Required method for Add-in Express add-in
		///NOTE: Modifications to the body of this method, method name,
		///and method signatures may be overwritten!
		///</summary>
		[ComRegisterFunction]
		public static void AddinRegister(Type t) {
			// Called on COM registration of the assembly; Add-in Express writes the add-in's
			// registration entries.
			ADXAddinModule.ADXRegister(t);
		}

		///<summary>
		///Required method for Add-in Express add-in
		///NOTE: Modifications to the body of this method, method name,
		///and method signatures may be overwritten!
		///</summary>
		[ComUnregisterFunction]
		public static void AddinUnregister(Type t) {
			// Called on COM unregistration; removes what AddinRegister wrote.
			ADXAddinModule.ADXUnregister(t);
		}

		///<summary>
		///Required method for Add-in Express add-in
		///NOTE: Modifications to the body of this method, method name,
		///and method signatures may be overwritten!
		///</summary>
		public override void UninstallControls() {
			base.UninstallControls();
		}

		/// <summary>
		/// Required by Add-in Express - do not modify.
		/// </summary>
		/// <returns></returns>
		public override System.ComponentModel.IContainer GetContainer() {
			// Creates the container on demand, so the framework never receives null even if
			// InitializeComponent has not run.
			if (components == null)
				components = new System.ComponentModel.Container();
			return components;
		}

		/// <summary>
		/// Used to obtain the singleton instance of the AddinModule class.
		/// </summary>
		public static AddinModule CurrentInstance {
			get {
				// The `as` cast yields null when the framework's current module is not this type.
				return ADXAddinModule.CurrentInstance as AddinModule;
			}
		}
		/// <summary>
		/// Returns a reference to the related Outlook Application object instance.
		/// </summary>
		public Microsoft.Office.Interop.Outlook._Application OutlookApp {
			get {
				// Null when the host application is not an Outlook application object.
				return this.HostApplication as Microsoft.Office.Interop.Outlook._Application;
			}
		}

        #region add-in handlers

		/// <summary>
		/// Toggles login and logout. With a stored token it asks for confirmation. OK clears and
		/// saves the token, pushes it to the service and marks the state RESET, then falls through
		/// to offer a new login. Cancel returns with nothing changed. With no token it goes
		/// straight to the login dialog.
		/// </summary>
		private void auth_OnClick(object sender, IRibbonControl control, bool pressed) {
			UserSettings userSettings = UserSettings.getInstance(false);

			if (!String.IsNullOrWhiteSpace(userSettings.AccessToken)) {
				DialogResult logout = MessageBox.Show("Are you sure you want to log out?", "Logout", MessageBoxButtons.OKCancel);
				if (logout == DialogResult.OK) {
					Global.AddInState = Global.AddinState.RESET;
					userSettings.AccessToken = "";
					userSettings.save(true);
					// Pushes the now-empty token to the service as well, so later requests stop
					// using the old one.
					officeService.UpdateSettings(userSettings.AccessToken, userSettings.Url, userSettings.proxyParams);
				} else {
					return;
				}
			}

			LoadAuthenticateWindow();
		}

		/// <summary>
		/// Reloads the project pane if one has been created. When authenticated, it also reloads
		/// the calendar and tasks, each only if the server enables that feature.
		/// </summary>
		private void refreshProject() {
			if (projectForm.GetCurrentForm() != null) {
				frmProjects form = (frmProjects)projectForm.GetCurrentForm();
				form.refresh();
			}
			if (Global.AddInState == Global.AddinState.AUTHENTICATED) {
				// Drops cached time zone data so that a zone change made since the last load is
				// used when items are converted.
				TimeZoneInfo.ClearCachedData();
				Integration integration = Integration.GetInstance();
				SettingsManager settingsManager = new SettingsManager(officeService);
				if (settingsManager.IsAppointmentsEnabled()) {
					integration.LoadCalendar(Integration.Session());
				}
				if (settingsManager.IsTasksEnabled()) {
					integration.LoadTasks(Integration.Session());
				}
			}
		}

		private void AddinModule_AddinInitialize(object sender, EventArgs e) {
			// log4net is configured from the XML file beside the assembly before cleanupLogFiles
			// looks for the rolling file appender that this configuration creates.
			FileInfo props = new FileInfo($"{Global.getAssemblyPath()}/log4netprops.xml");
			XmlConfigurator.Configure(props);
			cleanupLogFiles();
			var userSettings = UserSettings.getInstance(false);
			// A URL that is still this default counts as unconfigured at the connect check below,
			// just like an unreachable service.
			var defaultUrl = $"https://Server.Domain/Application/outlook-office/v1/~DBAlias";
			if (String.IsNullOrEmpty(userSettings.Url)) {
				userSettings.Url = defaultUrl;
			}
			// Stored before the service is created, because the error handlers passed below post
			// to this context.
			uiContext = System.Threading.SynchronizationContext.Current;
			// Every server-error callback is wrapped by OnUiThread, because these handlers show
			// dialogs and change the ribbon.
			OfficeServiceImpl.Init(
				userSettings.AccessToken,
				userSettings.Url,
				userSettings.proxyParams,
				GetUserAgentString(),
				new ServiceUnavailableHandler(OnUiThread(HandleUnavailableService)),
				new AuthenticationFailureHandler(OnUiThread(HandleAuthFailure)),
				new MethodNotAllowedHandler(OnUiThread(HandleNotAllowedMethod)),
				new ForbiddenExceptionHandler(OnUiThread(handleForbiddenException)),
				new NotFoundExceptionHandler(OnUiThread(handleNotFoundException)),
				new BadRequestExceptionHandler(OnUiThread(handleBadRequestException))
				);
			officeService = OfficeServiceImpl.GetInstance();
			try {
				// When the service cannot be reached or the URL is still the default, the token is
				// wiped and the settings dialog is shown modally. AddInState is not set in this
				// branch; the check below reads whatever state exists after the dialog closes.
				if (!officeService.canConnect() || userSettings.Url.Equals(defaultUrl)) {
					userSettings.AccessToken = "";
					userSettings.save(true);
					frmSettings form = new frmSettings(officeService, false);
					form.StartPosition = FormStartPosition.CenterScreen;
					form.ShowDialog();
					form.Dispose();
				} else {
					// Here AUTHENTICATED only means the service was reachable; whether a token
					// exists is checked below.
					Global.AddInState = Global.AddinState.AUTHENTICATED;
				}


				if (Global.AddInState == Global.AddinState.AUTHENTICATED) {
					auth.Enabled = true;
					// LoadAuthenticateWindow runs initialize and the refresh itself after a login,
					// and sets the state to RESET when the login is cancelled.
					if (String.IsNullOrWhiteSpace(userSettings.AccessToken)) {
						LoadAuthenticateWindow();
					} else {
						initialize();
						refreshProject();
					}
					// Set only by initialize, so a cancelled login or a throwing initialize skips
					// the detector worker.
					if (isInitialized) {
						projectFormDetector = new System.ComponentModel.BackgroundWorker();
						projectFormDetector.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ProjectFormDetector_DoWork);
						projectFormDetector.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ProjectFormDetector_RunWorkerCompleted);
						projectFormDetector.RunWorkerAsync();
					}
				} else {
					// Without an authenticated state, refresh and login are disabled, but settings
					// stays enabled so the URL can still be changed.
					refresh.Enabled = false;
					auth.Enabled = false;
				}
			} catch (Galsator.Common.Rest.Exceptions.ServiceNotAvailableException) {
			} catch (Galsator.Common.Rest.Exceptions.AuthenticationFailureException) {
				// already handled in the OfficeServiceImpl
			} catch (Exception ex) {
				// Any other failure shows a message, logs it and resets the state. isInitialized
				// keeps whatever value it had.
				Global.ShowError("Something went wrong while trying to load Plugin");
				Global.HandleError(ex.Message);
				Global.AddInState = Global.AddinState.RESET;
			}
		}

		/// <summary>
		/// Subscribes the global transfer handlers once the DoWork loop has seen the file-transfer
		/// singleton exist.
		/// </summary>
		private void ProjectFormDetector_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
			FileTransferManager.GetInstance().addGlobalPreTransferEventHandler(new EventHandler(FileTransferManager_FileTransferStarted));
			FileTransferManager.GetInstance().addGlobalPostTransferEventHandler(new EventHandler<FileTransferManager.FileTransferCompleteEventArgs>(FileTransferManager_FileTransferFinished));
		}

		/// <summary>
		/// Polls every 250 ms on a worker thread until the singleton exists. There is no timeout,
		/// so completion waits for as long as that takes.
		/// </summary>
		private void ProjectFormDetector_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
			while (FileTransferManager.GetInstance() == null) {
				System.Threading.Thread.Sleep(250);
			}
		}

		/// <summary>
		/// Greys out settings, refresh and login while any transfer is running.
		/// </summary>
		private void FileTransferManager_FileTransferStarted(object sender, EventArgs e) {
			disableAddIn();
		}

		/// <summary>
		/// Shows the results dialog only if at least one transfer failed. Example: three results
		/// with one success == false open the dialog; all successes skip it. The buttons are
		/// re-enabled either way.
		/// </summary>
		private void FileTransferManager_FileTransferFinished(object sender, FileTransferManager.FileTransferCompleteEventArgs e) {
			List<FileTransferManager.FileTransferResult> results = e.transferResults;
			if (results.Exists(p => p.success == false)) {
				var resultsDisplay = new Galsator.Common.UI.frmTransferResults(results);
				resultsDisplay.ShowDialog();
			}
			// Re-enables all three buttons whatever the login state was before the transfer.
			enableAddIn();
		}

		private void disableAddIn() {
			settings.Enabled = false;
			refresh.Enabled = false;
			auth.Enabled = false;
		}

		private void enableAddIn() {
			settings.Enabled = true;
			refresh.Enabled = true;
			auth.Enabled = true;
		}

		/// <summary>
		/// Runs once per session, after a reachable service and a token exist. A null settings
		/// reply throws before anything is enabled, which leaves isInitialized false.
		/// </summary>
		private void initialize() {
			var userSettings = UserSettings.getInstance(false);

			// These local values from UserSettings are replaced by the server's flags at the
			// SettingsManager calls below.
			Boolean documentsEnabled = userSettings.DocsEnabled;
			Boolean appointmentsEnabled = userSettings.ApptsEnabled;
			Boolean tasksEnabled = userSettings.TasksEnabled;
			Boolean invoicingEnabled = false;
			Boolean browserEnabled = userSettings.IsBrowserEn;

			// Image index 5 is keyed "logout.png" in the image list, so the button now shows the
			// logout state.
			auth.Image = 5;
			auth.Caption = "Logout";

			var settings = officeService.GetSettings();
			if(settings != null) {
				SystemName = settings.SystemName;
			} else {
				log.Info("Unable to initialize client settings");
				// AddinInitialize catches this exception type without a message, so a failed fetch
				// at start-up leaves the add-in quietly uninitialized.
				throw new ServiceNotAvailableException("Unable to initialize client settings");
			}

			// set a locator for later in the event of the DB being inaccessible
			string systemName = UserSettings.getInstance(false).GetSystemName();
			// Stores the name only when it differs from the cached one, so
			// HandleUnavailableService can still name the system when the server is down.
			if (String.IsNullOrEmpty(systemName) || !systemName.Equals(SystemName)) {
				UserSettings.getInstance(false).SaveSystemName(SystemName);
			}

			SettingsManager settingsManager = new SettingsManager(officeService);
			documentsEnabled = settingsManager.IsDocumentsEnabled();
			appointmentsEnabled = settingsManager.IsAppointmentsEnabled();
			tasksEnabled = settingsManager.IsTasksEnabled();
			invoicingEnabled = settingsManager.IsInvoicingEnabled();
			browserEnabled = settingsManager.IsBrowserEnabled();

			ApplyBranding();

			// The project pane is always enabled; each other form follows its server feature flag.
			projectForm.Enabled = true;
			browserForm.Enabled = browserEnabled;
			detailsFormTasks.Enabled = tasksEnabled;
			detailsFormAppts.Enabled = appointmentsEnabled;
			projectTasksForm.Enabled = tasksEnabled;
			projectAppointmentsForm.Enabled = appointmentsEnabled;

			try {
				// The Integration must exist before the event wrappers are built. An exception
				// here is logged and shown but not rethrown, so isInitialized still becomes true
				// below.
				Integration.CreateInstance(OutlookApp);
				galsatorEvents = new GalsatorItemEvents(this);
				calendarItemEvents = new CalendarItemEvents(this, officeService);
				taskItemEvents = new TaskItemEvents(this, officeService);
				deletedItemsEvents = new DeletedItemsEvents(this, officeService);

			} catch (Exception ex) {
				Global.ShowError("Error creating AddIn Instance. See log for more details.");
				Global.HandleError(ex.Message);
			}
			#region delete temp files at load
			// Remove any files in Session Documents folder from outlook
			if (System.IO.Directory.Exists(Global.WorkingPath + @"Session Documents\")) {
				// Session Documents and TempDownload are deleted outright, while the download
				// folder below is only emptied and itself kept. Each folder's failure is logged
				// separately.
				try {
					System.IO.Directory.Delete(Global.WorkingPath + @"Session Documents\", true);
				} catch (Exception ex) {
					Global.HandleError(ex);
				}
			}

			// Clean out the temp download directory
			if (System.IO.Directory.Exists(Global.WorkingPath + @"TempDownload\")) {
				try {
					System.IO.Directory.Delete(Global.WorkingPath + @"TempDownload\", true);
				} catch (Exception ex) {
					Global.HandleError(ex);
				}
			}

			// Remove any files in the download directory and any subfolders
			if (System.IO.Directory.Exists(Global.WorkingPath + @"Galsator\")) {
				DirectoryInfo downloadDirectory = new DirectoryInfo(Global.WorkingPath + @"Galsator\");
				try {
					foreach (var file in downloadDirectory.GetFiles())
						file.Delete();
					foreach (var subDirectory in downloadDirectory.GetDirectories())
						subDirectory.Delete(true);
				} catch (Exception ex) {
					Global.HandleError(ex);
				}
			}
#endregion
			// Set last, so any throw earlier in this method leaves it false.
			isInitialized = true;
		}

		/// <summary>
		/// User-agent string handed to the service on Init.
		/// </summary>
		private string GetUserAgentString() => "galsator-outlook";

		/// <summary>
		/// The server error handlers show dialogs and change the ribbon, so a call from another
		/// thread (the sync timers) is queued to the add-in's UI thread.
		/// </summary>
		private Action OnUiThread(Action handler) {
			// The wrapper runs the handler inline when already on the captured context. Otherwise
			// it posts the call and returns at once, so the handler runs later on that context.
			return () => {
				if (System.Threading.SynchronizationContext.Current == uiContext) {
					handler();
				} else {
					uiContext.Post(state => handler(), null);
				}
			};
		}


		/// <summary>
		/// Replaces the ribbon tab caption with the server's system name.
		/// </summary>
		private void ApplyBranding() {
			adxRibbonTab1.Caption = SystemName;
		}

		/// <summary>
		/// Clears the stored token and pushes it to the service; with a proxy enabled but invalid
		/// it stays logged out instead of prompting, and marks itself initialized only when initialize
		/// has created the Integration, so a later login runs initialize if it has not. A failure met
		/// while the login dialog is showing is left to it.
		/// </summary>
		public void HandleAuthFailure() {
			// While the login dialog is open, the failure is left to that dialog, which avoids
			// stacking a second login prompt.
			if (System.Windows.Forms.Application.OpenForms.OfType<frmAuthentication>().Any()) {
				return;
			}
			UserSettings userSettings = UserSettings.getInstance(false);
			Global.AddInState = Global.AddinState.RESET;
			userSettings.AccessToken = "";
			userSettings.save(true);
			officeService.UpdateSettings(userSettings.AccessToken, userSettings.Url, userSettings.proxyParams);
			// With a proxy that is enabled but fails validation, it stays logged out instead of
			// prompting, because a login could not reach the server anyway.
			if (userSettings.IsProxyEnabled && !officeService.validProxy()) {
				auth.Caption = "Login";
				refresh.Enabled = false;
				// Counts as initialized only if an Integration already exists, so a later login
				// calls initialize only when it never succeeded.
				isInitialized = Integration.GetInstance() != null;
			} else {
				LoadAuthenticateWindow();
			}
		}

		public void HandleNotAllowedMethod() {
			Global.ShowError("The action that you're trying to perform is not allowed by the service");
		}

		public void handleForbiddenException() {
			Global.ShowError("This action could not be completed - operation not allowed. See your system administrator.");
		}

		public void handleNotFoundException() {
			Global.ShowError("The resource that you were looking for could not be found.");
		}

		public void handleBadRequestException() {
			Global.ShowError("This action could not be completed. See your system administrator.");
		}

		/// <summary>
		/// Shows the login dialog modally, then judges the result only by whether a token was
		/// saved. An empty token means cancelled, anything else means logged in.
		/// </summary>
		private void LoadAuthenticateWindow() {
			UserSettings userSettings = UserSettings.getInstance(false);
			frmAuthentication form = new frmAuthentication(officeService);
			form.StartPosition = FormStartPosition.CenterScreen;
			form.ShowDialog();
			if (String.IsNullOrWhiteSpace(userSettings.AccessToken)) {// Login was cancelled
				Global.AddInState = Global.AddinState.RESET;
				auth.Caption = "Login";
				refresh.Enabled = false;
				// Image index 4 is keyed "login.png", which restores the login look.
				auth.Image = 4;
			} else {
				// Remaining code is required for successful login
				MessageBox.Show("Credentials will be used for both Outlook and Office addins. If you change the credentials in the Office addin, it will impact the Outlook addin and vice versa since the addins share a configuration file.");
				Global.AddInState = Global.AddinState.AUTHENTICATED;
				auth.Caption = "Logout";
				auth.Image = 5;
				refresh.Enabled = true;
				// Initialize runs on the first successful login only; after start-up it also
				// connects the folders, which start-up left unconnected without an Integration.
				if (!isInitialized) {
					initialize();
					// Before start-up completes, AddinStartupComplete wires the folders itself;
					// after it, this login must do so.
					if (startupComplete) connectOutlookFolders();
				}

			}
			// This also runs after a cancelled login once initialized. refreshProject then only
			// refreshes the project pane, because the state is RESET.
			if (isInitialized) {
				refreshProject();
			}
		}

		/// <summary>
		/// Disables every form and hides the ribbon tab so nothing can call the service. It then
		/// names the system in the message when a name is known.
		/// </summary>
		public void HandleUnavailableService() {
			try {
				projectForm.Enabled = false;
				browserForm.Enabled = false;
				detailsFormTasks.Enabled = false;
				detailsFormAppts.Enabled = false;
				projectTasksForm.Enabled = false;
				projectAppointmentsForm.Enabled = false;

				// hiding the ribbon prevents interaction with the Add-in
				this.adxRibbonTab1.Visible = false;

				string cachedSystemName = UserSettings.getInstance(false).GetSystemName();
				//figure out what to display based on state
				if (String.IsNullOrEmpty(SystemName) && !String.IsNullOrEmpty(cachedSystemName)) {
					SystemName = cachedSystemName;
				}
				if (String.IsNullOrEmpty(SystemName)) {
					MessageBox.Show("The service you are looking for is unavailable.  Please contact your system administrator.");
				} else {
					MessageBox.Show("Your " + SystemName + " add-in is unavailable.  Please contact your system administrator.");
				}
			} catch (Exception ex) {
				// Errors here are logged only, since this handler may already be running from a
				// posted call.
				Global.HandleError(ex);
			}
		}



		public void setBrowserFormFolderName(string folderName) {
			this.browserForm.FolderName = folderName;
		}

		/// <summary>
		/// Both details forms share one folder name.
		/// </summary>
		public void setDetailsFormFolderName(string folderName) {
			this.detailsFormTasks.FolderName = folderName;
			this.detailsFormAppts.FolderName = folderName;
		}

		public ADXOlFormsCollectionItem getBrowserForm() {
			return browserForm;
		}

		/// <summary>
		/// destroyEventHandler skips wrappers that are still null, which covers a session where
		/// initialize never ran.
		/// </summary>
		private void AddinModule_AddinBeginShutdown(object sender, EventArgs e) {
			try {
				destroyEventHandler(calendarItemEvents);
				destroyEventHandler(taskItemEvents);
				destroyEventHandler(galsatorEvents);
				destroyEventHandler(deletedItemsEvents);
			} catch (System.SystemException ex) {
				Global.HandleError(ex);
			}
		}

		private void AddinModule_AddinStartupComplete(object sender, EventArgs e) {
			// Set before the Integration check so that a login occurring later knows start-up has
			// passed.
			startupComplete = true;
			try {
				if (Integration.GetInstance() != null) {
					connectOutlookFolders();
				}
			} catch (Exception ex) {
				Galsator.Common.Helpers.Global.HandleError(ex);
			}
		}

		/// <summary>
		/// Wires calendar, tasks and deleted items first, then the Integration's view folder if
		/// there is one. It needs the wrappers that initialize creates.
		/// </summary>
		private void connectOutlookFolders() {
			SetDefaultCalendarFolder();
			SetDefaultTaskFolder();
			SetDefaultDeletedItemsFolder();

			Redemption.RDOFolder viewFolder = Integration.FolderView();
			if (viewFolder != null) {
				// Opens the view folder through Outlook by its EntryID within the Integration's
				// store.
				Microsoft.Office.Interop.Outlook.MAPIFolder outlookFolder = CurrentInstance.OutlookApp.Session.GetFolderFromID(viewFolder.EntryID, Integration.GetInstance().galsatorStore.EntryID);
				galsatorEvents.ConnectTo(outlookFolder, true);
			}
		}

		/// <summary>
		/// Picks the folder name by the server's default-calendar setting. If the default calendar
		/// already has that name, it is connected; otherwise a subfolder with that name is searched
		/// for; failing both, the subfolder is created and connected.
		/// </summary>
		private void SetDefaultCalendarFolder() {
			Microsoft.Office.Interop.Outlook.MAPIFolder calendar = OutlookApp.GetNamespace("MAPI").GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
			string entryID = null;
			SettingsManager settingsManager = new SettingsManager(officeService);
			string calendarName = settingsManager.isDefaultCalendarEnabled() ? Global.DEFAULT_CALENDAR : Global.GALSATOR_CALENDAR;

			if (!calendar.Name.Equals(calendarName)) {
				Microsoft.Office.Interop.Outlook.Folders subFolders = calendar.Folders;
				foreach (MAPIFolder f in subFolders) {
					if (f.Name.Equals(calendarName)) { // only want to listen to ours if one exists
						calendarItemEvents.ConnectTo(f, true);
						galsatorEvents.ConnectTo(f, true);
						entryID = f.EntryID;
					}
				}
			} else {
				calendarItemEvents.ConnectTo(calendar, true);
				galsatorEvents.ConnectTo(calendar, true);
				entryID = calendar.EntryID;
			}

			// if we didn't find the calendar we'll create it here and listen to it
			if (entryID == null) {
				Microsoft.Office.Interop.Outlook.MAPIFolder defaultCalendarParentFolder = OutlookApp.GetNamespace("MAPI").GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);

				Microsoft.Office.Interop.Outlook.MAPIFolder newCalendar = defaultCalendarParentFolder.Folders.Add(calendarName);
				calendarItemEvents.ConnectTo(newCalendar, true);
				galsatorEvents.ConnectTo(newCalendar, true);
			}
		}

		/// <summary>
		/// Follows the same rules as the calendar method, using the tasks default folder and the
		/// task names.
		/// </summary>
		private void SetDefaultTaskFolder() {
			Microsoft.Office.Interop.Outlook.MAPIFolder taskFolder = OutlookApp.GetNamespace("MAPI").GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
			string entryID = null;
			SettingsManager settingsManager = new SettingsManager(officeService);
			string calendarName = settingsManager.isDefaultCalendarEnabled() ? Global.DEFAULT_TASKS : Global.GALSATOR_TASKS;

			if (!taskFolder.Name.Equals(calendarName)) {
				Microsoft.Office.Interop.Outlook.Folders subFolders = taskFolder.Folders;
				foreach (MAPIFolder f in subFolders) {
					if (f.Name.Equals(calendarName)) { // only want to listen to ours if one exists
						taskItemEvents.ConnectTo(f, true);
						galsatorEvents.ConnectTo(f, true);
						entryID = f.EntryID;
					}
				}
			} else {
				taskItemEvents.ConnectTo(taskFolder, true);
				galsatorEvents.ConnectTo(taskFolder, true);
				entryID = taskFolder.EntryID;
			}

			// if we didn't find the task folder we'll create it here and listen to it
			if (entryID == null) {
				Microsoft.Office.Interop.Outlook.MAPIFolder defaultTaskParentFolder = OutlookApp.GetNamespace("MAPI").GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);

				Microsoft.Office.Interop.Outlook.MAPIFolder newTask = defaultTaskParentFolder.Folders.Add(calendarName);
				taskItemEvents.ConnectTo(newTask, true);
				galsatorEvents.ConnectTo(newTask, true);
			}

		}

		/// <summary>
		/// Connects the deleted-items wrapper to Outlook's default Deleted Items folder.
		/// </summary>
		private void SetDefaultDeletedItemsFolder() {
			deletedItemsEvents.ConnectTo(AddinExpress.MSO.ADXOlDefaultFolders.olFolderDeletedItems, true);
		}

		/// <summary>
		/// The folder is looked up under the calendar root when its name contains the current
		/// calendar name, and under the tasks root otherwise.
		/// </summary>
		private void connectEventsFolder(string folderName, ADXOutlookItemsEvents eventHandler) {
			SettingsManager settingsManager = new SettingsManager(officeService);
			string calendarName = settingsManager.isDefaultCalendarEnabled() ? Global.DEFAULT_CALENDAR : Global.GALSATOR_CALENDAR;

			string EntryID = Integration.GetInstance().FindFolderByName(folderName, folderName.Contains(calendarName) ? AddinExpress.MSO.ADXOlDefaultFolders.olFolderCalendar : AddinExpress.MSO.ADXOlDefaultFolders.olFolderTasks, false);
			Microsoft.Office.Interop.Outlook.MAPIFolder folder = OutlookApp.GetNamespace("MAPI").GetFolderFromID(EntryID);

			eventHandler.ConnectTo(folder, true);
		}

		/// <summary>
		/// A null wrapper is skipped; otherwise its folder connection is removed.
		/// </summary>
		private void destroyEventHandler(ADXOutlookItemsEvents eventHandler) {
			if (eventHandler != null) {
				eventHandler.RemoveConnection();
				eventHandler = null;
			}
		}
		#endregion

		private void settings_OnClick(object sender, IRibbonControl control, bool pressed) {
			LoadSettingsWindow();
		}

		/// <summary>
		/// After the modal settings dialog, a state of AUTHENTICATED with no token means the
		/// service is reachable but nobody is logged in, so login is offered right away.
		/// </summary>
		private void LoadSettingsWindow() {
			frmSettings form = new frmSettings(officeService, false);
			form.StartPosition = FormStartPosition.CenterParent;
			form.ShowDialog();
			form.Dispose();
			UserSettings userSettings = UserSettings.getInstance(false);
			if (Global.AddInState == Global.AddinState.AUTHENTICATED && String.IsNullOrWhiteSpace(userSettings.AccessToken)) {
				auth.Enabled = true;
				LoadAuthenticateWindow();
			}
		}

		private void help_OnClick(object sender, IRibbonControl control, bool pressed) {
			try {
				// Shown modelessly; any failure creating the browser is shown as an error message.
				var help = new frmHelpBrowser();
				help.Show();
			} catch (Exception ex) {
				Global.ShowError(ex.Message);
			}
		}

		private void version_OnClick(object sender, IRibbonControl control, bool pressed) {
			// The version string carries a "{plugin}" placeholder, which is filled in with
			// "Outlook".
			Global.ShowInfo(Global.getVersionString(this.GetType()).Replace("{plugin}", "Outlook"));
		}

		private void adxOutlookEvents_Quit(object sender, System.EventArgs e) {
			// On host major version 14 or later, and for the shutdown behavior checked here, the
			// shutdown handler is called directly from Quit.
			if (this.HostMajorVersion >= 14 && OutlookShutdownBehavior == ((AddinExpress.MSO.OutlookShutdownBehavior)(1))) {
				AddinModule_AddinBeginShutdown(sender, e);
			}

			// Remove any files in Session Documents folder from outlook
			if (System.IO.Directory.Exists(Global.WorkingPath + @"Session Documents\")) {
				try {
					System.IO.Directory.Delete(Global.WorkingPath + @"Session Documents\", true);
				} catch (Exception ex) {
					Global.HandleError(ex);
				}
			}

			// Clean out the temp download directory
			if (System.IO.Directory.Exists(Global.WorkingPath + @"TempDownload\")) {
				try {
					System.IO.Directory.Delete(Global.WorkingPath + @"TempDownload\", true);
				} catch (Exception ex) {
					Global.HandleError(ex);
				}
			}

			// Remove any files in the download directory and any subfolders
			if (System.IO.Directory.Exists(Global.WorkingPath + @"Galsator\")) {
				DirectoryInfo downloadDirectory = new DirectoryInfo(Global.WorkingPath + @"Galsator\");
				try {
					foreach (var file in downloadDirectory.GetFiles())
						file.Delete();
					foreach (var subDirectory in downloadDirectory.GetDirectories())
						subDirectory.Delete(true);
				} catch (Exception ex) {
					Global.HandleError(ex);
				}
			}
		}

		/// <summary>
		/// Reloads only the calendar and tasks, without refreshing the project pane; the button is
		/// disabled whenever no one is logged in.
		/// </summary>
		private void refresh_OnClick(object sender, IRibbonControl control, bool pressed) {
			Integration integration = Integration.GetInstance();
			SettingsManager settingsManager = new SettingsManager(officeService);
			TimeZoneInfo.ClearCachedData();
			if (settingsManager.IsAppointmentsEnabled()) {
				integration.LoadCalendar(Integration.Session());
			}
			if (settingsManager.IsTasksEnabled()) {
				integration.LoadTasks(Integration.Session());
			}
		}

		/// <summary>
		/// Deletes this add-in's log files created more than 60 days ago. Example: when run at noon
		/// on day 100, a file created on day 39 is deleted and one created on day 41 is kept.
		/// </summary>
		private void cleanupLogFiles() {
			var retentionDate = DateTime.Now.AddDays(-60);

			var currentLogDirectory = string.Empty;

			var repository = LogManager.GetAllRepositories().FirstOrDefault();
			// Throws when log4net exposes no repository at all.
			if (repository == null)
				throw new NotSupportedException("Log4Net has not been configured yet.");

			var appender =
				repository
				.GetAppenders()
				.Where(x => x.GetType() == typeof(RollingFileAppender))
				.FirstOrDefault();
			// Uses the first rolling file appender's folder; with no such appender nothing is
			// deleted.
			if (appender != null) {
				var fileAppender = (RollingFileAppender)appender;
				currentLogDirectory = Path.GetDirectoryName(fileAppender.File);

				CleanUp(currentLogDirectory, "GalsatorOfficeLinkOutlook", retentionDate);

			} 

		}

		/// <summary>
		/// Rejects an empty folder or prefix. A folder that does not exist, or holds no matching
		/// files, returns without deleting anything.
		/// </summary>
		private void CleanUp(string logDirectory, string logPrefix, DateTime date) {
			if (string.IsNullOrEmpty(logDirectory))
				throw new ArgumentException("logDirectory is missing");

			if (string.IsNullOrEmpty(logPrefix))
				throw new ArgumentException("logPrefix is missing");

			var directory = new DirectoryInfo(logDirectory);
			if (!directory.Exists)
				return;
			// Matches only files in the folder itself, not in subfolders, and compares creation
			// time rather than last write time.
			var files = directory.GetFiles($@"*{logPrefix}*.log");
			if (files.Length == 0)
				return;

			foreach (var file in files) {
				if (file.CreationTime < date) {
					file.Delete();
				}
			}
		}
	}
}
