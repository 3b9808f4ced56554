/*
 * Adds buttons to Outlook, Word and Excel that hand the selected e-mails or the active document to
 * an external program reached through the KPCom.KPInfo and KPCom.KPFunc COM classes. At startup
 * the module creates both COM objects by ProgID and reads two directory paths from them. Only when
 * both paths are non-empty does it set isKPInit, which enables every button. A click is routed to
 * SaveMailFromExplorer, SaveMailFromInspector, SaveWord or SaveExcel, which write numbered export
 * files into the temporary directory and then call DodajMail or DodajDokument on the KPCom.KPFunc
 * object. Outlook activation events keep activeExplorer and activeInspector current for the mail
 * paths, and any failure is logged, shown in a message box, and the export files are deleted.
 */
namespace KPOTAddin
{
    #region Directives

    using System;
    using System.Text;
    using System.IO;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Reflection;
    using System.Windows.Forms;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Excel = Microsoft.Office.Interop.Excel;
    using Word = Microsoft.Office.Interop.Word;
    using AddinExpress.MSO;

    #endregion


    /// <summary>
    /// The Guid and ProgId give the COM identity that AddinRegister and AddinUnregister pass to the
    /// base class helpers through the type argument.
    /// </summary>
    [Guid("85D7F8F8-7B88-456B-837E-EBDD8EC1AF7B"),
    ProgId("KPOTAddin.AddinModule")]
    public class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        // required designer variable

        private IContainer components;
        /// <summary>
        /// Type handles and instances of the two KPCom classes, created late-bound in kpComConnect.
        /// Every call into them goes through InvokeMember on the matching Type and instance pair,
        /// so each Type must come from the same ProgID as its instance.
        /// </summary>
        private Type kpComInfoType;
        private object kpComInfo;
        private Type kpComFuncType;
        private object kpComFunc;
        private const string wndName = "Pasek narzędzi Kancelarii Prawnej";

        /// <summary>
        /// Six-digit sequence number for the mail files of one export batch. An empty string means
        /// no file has been written yet in the batch, and both mail save paths reset it to empty
        /// before they start.
        /// </summary>
        private string mailCounter = "";
        /// <summary>
        /// Both directories are read from the KPCom.KPInfo object during initialization. File names
        /// are appended by plain concatenation, so each value is used as if it already ends with a
        /// path separator.
        /// </summary>
        private string kpTempDir = "";
        private string kpDir = "";
        /// <summary>
        /// True only after both COM objects exist and both directories came back non-empty. It
        /// gates every save path and, through UpdateControls, the Enabled state of all buttons.
        /// </summary>
        private bool isKPInit = false;
        /// <summary>
        /// Cleared by outlookEvents_ExplorerClose once no explorer remains. While it is false,
        /// InspectorActivate stops updating activeInspector.
        /// </summary>
        private bool canConnect = true;

        /// <summary>
        /// The last activated Outlook windows, set by the activation events and read by the two
        /// mail save paths. activeExplorer is nulled on deactivation, and SaveMailFromExplorer does
        /// nothing while it is null.
        /// </summary>
        private Outlook._Inspector activeInspector = null;
        private Outlook._Explorer activeExplorer = null;

        private AddinExpress.MSO.ADXOutlookAppEvents outlookEvents;
        private AddinExpress.MSO.ADXOlExplorerCommandBar expCmdBar;
        private AddinExpress.MSO.ADXOlInspectorCommandBar insCmdBar;
        private AddinExpress.MSO.ADXCommandBarButton btnInsCmdBarAddMail;
        private System.Windows.Forms.ImageList imageListIco;
        private AddinExpress.MSO.ADXContextMenu adxContextMenu;
        private AddinExpress.MSO.ADXCommandBarButton btnContextMenu;
        private AddinExpress.MSO.ADXRibbonContextMenu adxRibbonContextMenu;
        private AddinExpress.MSO.ADXRibbonButton btnRibbonContextMenu;
        private AddinExpress.MSO.ADXRibbonTab adxRibbonTab;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonToolbarGroup;
        private System.Windows.Forms.ImageList imageListBmp;
        private AddinExpress.MSO.ADXRibbonMenuSeparator adxRibbonContextMenuSeparator;
        private AddinExpress.MSO.ADXCommandBar wordExcelCmdBar;
        private AddinExpress.MSO.ADXCommandBarButton btnExpCmdBarAddMail;
        private AddinExpress.MSO.ADXCommandBarButton btnWordExcelCmdBar;
        private AddinExpress.MSO.ADXRibbonButton btnRibbonToolbar;

        public AddinModule()
        {
            // This call is required by the ADX Add-in Wizard
            InitializeComponent();
        }

        #region Components services

        /// <summary>
        /// Creates every command bar, ribbon and context-menu control inside components so they
        /// share its lifetime, then wires the clicks. The explorer toolbar and the classic context
        /// menu both use btnExpContexMenuAddMail_Click, and the ribbon context menu uses
        /// btnRibbonExpOnClick. The ribbon tab button uses btnRibbonOnClick, which picks the path
        /// by host and context. The buttons start disabled until UpdateControls runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.outlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.expCmdBar = new AddinExpress.MSO.ADXOlExplorerCommandBar(this.components);
            this.btnExpCmdBarAddMail = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.imageListBmp = new System.Windows.Forms.ImageList(this.components);
            this.imageListIco = new System.Windows.Forms.ImageList(this.components);
            this.insCmdBar = new AddinExpress.MSO.ADXOlInspectorCommandBar(this.components);
            this.btnInsCmdBarAddMail = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxContextMenu = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.btnContextMenu = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxRibbonContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.adxRibbonContextMenuSeparator = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.btnRibbonContextMenu = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonToolbarGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.btnRibbonToolbar = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.wordExcelCmdBar = new AddinExpress.MSO.ADXCommandBar(this.components);
            this.btnWordExcelCmdBar = new AddinExpress.MSO.ADXCommandBarButton(this.components);

            // Outlook events
            this.outlookEvents.InspectorActivate += new AddinExpress.MSO.ADXOlInspector_EventHandler(outlookEvents_InspectorActivate);
            this.outlookEvents.ExplorerActivate += new AddinExpress.MSO.ADXOlExplorer_EventHandler(outlookEvents_ExplorerActivate);
            this.outlookEvents.ExplorerDeactivate += new AddinExpress.MSO.ADXOlExplorer_EventHandler(outlookEvents_ExplorerDeactivate);
            this.outlookEvents.ExplorerClose += new AddinExpress.MSO.ADXOlExplorer_EventHandler(outlookEvents_ExplorerClose);

            // expCmdBar
            this.expCmdBar.CommandBarName = "Pasek narzędzi Kancelarii Prawnej";
            this.expCmdBar.CommandBarTag = "001b0241-30df-46b6-b313-7360650613a8";
            this.expCmdBar.Controls.Add(this.btnExpCmdBarAddMail);
            this.expCmdBar.Temporary = true;
            this.expCmdBar.UpdateCounter = 33;

            // btnExpCmdBarAddMail
            this.btnExpCmdBarAddMail.Caption = "Dodaj do KP";
            this.btnExpCmdBarAddMail.ControlTag = "502c2fab-cd61-4372-b825-c43d9db2276f";
            this.btnExpCmdBarAddMail.Enabled = false;
            this.btnExpCmdBarAddMail.Image = 0;
            this.btnExpCmdBarAddMail.ImageList = this.imageListBmp;
            this.btnExpCmdBarAddMail.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnExpCmdBarAddMail.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.btnExpCmdBarAddMail.Temporary = true;
            this.btnExpCmdBarAddMail.TooltipText = "Dodawanie zaznaczonych E-Maili do programu Kancelaria Prawna";
            this.btnExpCmdBarAddMail.UpdateCounter = 26;
            this.btnExpCmdBarAddMail.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnExpContexMenuAddMail_Click);

            // imageListBmp
            this.imageListBmp.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBmp.ImageStream")));
            this.imageListBmp.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListBmp.Images.SetKeyName(0, "kp.bmp");

            // imageListIco
            this.imageListIco.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListIco.ImageStream")));
            this.imageListIco.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListIco.Images.SetKeyName(0, "_kpoutlook.ico");

            // insCmdBar
            this.insCmdBar.CommandBarName = "Pasek narzędzi Kancelarii Prawnej";
            this.insCmdBar.CommandBarTag = "0e938e36-eb8a-4987-8f4b-3354e668574a";
            this.insCmdBar.Controls.Add(this.btnInsCmdBarAddMail);
            this.insCmdBar.Temporary = true;
            this.insCmdBar.UpdateCounter = 24;
            this.insCmdBar.UseForRibbon = true;

            // btnInsCmdBarAddMail
            this.btnInsCmdBarAddMail.Caption = "Dodaj do KP";
            this.btnInsCmdBarAddMail.ControlTag = "18d4d4c5-1b00-4490-80f6-015c2c3627b4";
            this.btnInsCmdBarAddMail.Enabled = false;
            this.btnInsCmdBarAddMail.Image = 0;
            this.btnInsCmdBarAddMail.ImageList = this.imageListBmp;
            this.btnInsCmdBarAddMail.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnInsCmdBarAddMail.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.btnInsCmdBarAddMail.Temporary = true;
            this.btnInsCmdBarAddMail.TooltipText = "Dodawanie zaznaczonego E-Maila do programu Kancelaria Prawna";
            this.btnInsCmdBarAddMail.UpdateCounter = 23;
            this.btnInsCmdBarAddMail.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnInsCmdBarAddMail_Click);

            // adxContextMenu
            this.adxContextMenu.CommandBarName = "Context Menu";
            this.adxContextMenu.CommandBarTag = "bbc131cd-1f6d-4f8e-9968-91d07ff8e4ee";
            this.adxContextMenu.Controls.Add(this.btnContextMenu);
            this.adxContextMenu.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.adxContextMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.adxContextMenu.Temporary = true;
            this.adxContextMenu.UpdateCounter = 10;

            // btnContextMenu
            this.btnContextMenu.Caption = "Dodaj do Kancelarii Prawnej";
            this.btnContextMenu.ControlTag = "380a7f71-1464-403a-af23-44ffa7813a38";
            this.btnContextMenu.Image = 0;
            this.btnContextMenu.ImageList = this.imageListBmp;
            this.btnContextMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnContextMenu.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.btnContextMenu.Temporary = true;
            this.btnContextMenu.TooltipText = "Dodawanie zaznaczonych E-Maili do programu Kancelaria Prawna";
            this.btnContextMenu.UpdateCounter = 17;
            this.btnContextMenu.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnExpContexMenuAddMail_Click);

            // adxRibbonContextMenu
            this.adxRibbonContextMenu.ContextMenuNames.AddRange(new string[] {
                "Outlook.Explorer.ContextMenuMailItem"});
            this.adxRibbonContextMenu.Controls.Add(this.adxRibbonContextMenuSeparator);
            this.adxRibbonContextMenu.Controls.Add(this.btnRibbonContextMenu);
            this.adxRibbonContextMenu.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));

            // adxRibbonContextMenuSeparator
            this.adxRibbonContextMenuSeparator.Id = "adxRibbonMenuSeparator_c1436c9f5438478ab5ed5942cfeaefb4";
            this.adxRibbonContextMenuSeparator.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));

            // btnRibbonContextMenu
            this.btnRibbonContextMenu.Caption = "Dodaj do Kancelarii Prawnej";
            this.btnRibbonContextMenu.Id = "adxRibbonButton_e7c2f7cc3e554cee8fcdfd44eca52d4d";
            this.btnRibbonContextMenu.Image = 0;
            this.btnRibbonContextMenu.ImageList = this.imageListIco;
            this.btnRibbonContextMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnRibbonContextMenu.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            this.btnRibbonContextMenu.ScreenTip = "Dodawanie zaznaczonych E-Maili do programu Kancelaria Prawna";
            this.btnRibbonContextMenu.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnRibbonExpOnClick);

            // adxRibbonTab
            this.adxRibbonTab.Caption = "Pasek narzędzi Kancelarii Prawnej";
            this.adxRibbonTab.Controls.Add(this.adxRibbonToolbarGroup);
            this.adxRibbonTab.Id = "adxRibbonTab_1a54424242ce486a8e37597e7b2cb2c8";
            this.adxRibbonTab.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((((AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookMailRead) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));

            // adxRibbonToolbarGroup
            this.adxRibbonToolbarGroup.Caption = "Dodawanie";
            this.adxRibbonToolbarGroup.Controls.Add(this.btnRibbonToolbar);
            this.adxRibbonToolbarGroup.Id = "adxRibbonGroup_0ccdaa5f69374e7a84f1268b7433d7c2";
            this.adxRibbonToolbarGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonToolbarGroup.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((((AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookMailRead) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));

            // btnRibbonToolbar
            this.btnRibbonToolbar.Caption = "Dodaj do KP";
            this.btnRibbonToolbar.Id = "adxRibbonButton_d2eac81436cd4f678c6a9f335b2f1fd4";
            this.btnRibbonToolbar.Image = 0;
            this.btnRibbonToolbar.ImageList = this.imageListIco;
            this.btnRibbonToolbar.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnRibbonToolbar.Ribbons = ((AddinExpress.MSO.ADXRibbons)(((((AddinExpress.MSO.ADXRibbons.msrExcelWorkbook | AddinExpress.MSO.ADXRibbons.msrWordDocument) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookMailRead) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose) 
            | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer)));
            this.btnRibbonToolbar.ScreenTip = "Dodawanie dokumentu do programu Kancelaria Prawna";
            this.btnRibbonToolbar.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.btnRibbonOnClick);

            // wordExcelCmdBar
            this.wordExcelCmdBar.CommandBarName = "Pasek narzędzi Kancelarii Prawnej";
            this.wordExcelCmdBar.CommandBarTag = "09d1ccfa-33af-4e97-9661-c47c343d4e47";
            this.wordExcelCmdBar.Controls.Add(this.btnWordExcelCmdBar);
            this.wordExcelCmdBar.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel | AddinExpress.MSO.ADXOfficeHostApp.ohaWord;
            this.wordExcelCmdBar.Temporary = true;
            this.wordExcelCmdBar.UpdateCounter = 24;
            this.wordExcelCmdBar.UseForRibbon = true;

            // btnWordExcelCmdBar
            this.btnWordExcelCmdBar.Caption = "Dodaj do KP";
            this.btnWordExcelCmdBar.ControlTag = "3dd41d34-70e8-4fbf-b811-e0d7c3f02e5c";
            this.btnWordExcelCmdBar.Enabled = false;
            this.btnWordExcelCmdBar.Image = 0;
            this.btnWordExcelCmdBar.ImageList = this.imageListIco;
            this.btnWordExcelCmdBar.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnWordExcelCmdBar.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.btnWordExcelCmdBar.Temporary = true;
            this.btnWordExcelCmdBar.TooltipText = "Dodawanie dokumentu do programu Kancelaria Prawna";
            this.btnWordExcelCmdBar.UpdateCounter = 6;
            this.btnWordExcelCmdBar.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnWordExcelCmdBar_Click);

            // 
            // AddinModule
            // 
            this.AddinName = "KPOTAddin";
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaWord | AddinExpress.MSO.ADXOfficeHostApp.ohaExcel | AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
        }

        /// <summary>
        /// Hands the designer container to the add-in base class, creating an empty one if
        /// InitializeComponent has not run, so the caller never receives null.
        /// </summary>
        public override IContainer GetContainer()
        {
            if (components == null)
            {
                components = new Container();
            }
            return components;
        }

        /// <summary>
        /// COM registration entry points; each one only forwards the registered type to the
        /// matching base class helper.
        /// </summary>
        [ComRegisterFunction()]
        public static void AddinRegister(Type t)
        {
            AddinExpress.MSO.ADXAddinModule.ADXRegister(t);
        }

        [ComUnregisterFunction()]
        public static void AddinUnregister(Type t)
        {
            AddinExpress.MSO.ADXAddinModule.ADXUnregister(t);
        }
        
        public override void UninstallControls()
        {
            base.UninstallControls();
        }
        #endregion

        /// <summary>
        /// Each host accessor returns null unless the current host is that application. This is how
        /// the click handlers tell Outlook, Word and Excel apart.
        /// </summary>
        internal Outlook._Application OutlookHost()
        {
            return this.HostApplication as Outlook._Application;
        }

        internal Word._Application WordHost()
        {
            return this.HostApplication as Word._Application;
        }

        internal Excel._Application ExcelHost()
        {
            return this.HostApplication as Excel._Application;
        }

        #region General function
        /// <summary>
        /// Runs once per host start. It connects to KPCom, loads both directories and hides the
        /// classic command bars on newer hosts. It then always calls UpdateControls, so the buttons
        /// reflect isKPInit even after a failure.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, EventArgs e) 
        {
            // Reset first so that an early exit or an exception leaves every button disabled.
            isKPInit = false;

            try
            {
                // When the host reports adxsmStartAfter, nothing is connected, isKPInit stays
                // false and all buttons stay disabled.
                if (this.StartMode != AddinExpress.MSO.ADXStartMode.adxsmStartAfter)
                {
                    if (kpComConnect())
                    {
                        kpTempDir = getKPTempDir();
                        kpDir = getKPDir();

                        // Both paths must be non-empty. getKPTempDir and getKPDir return empty
                        // strings after showing their own error message.
                        if (kpTempDir != "" && kpDir != "")
                        {
                            isKPInit = true;
                        }
                    }

                    // IndexOf(...) == 0 is a prefix test on the host version string. A version
                    // starting with 14. or 15. clears UseForRibbon and Visible on the explorer
                    // bar, inspector bar, classic context menu and Word/Excel bar, leaving only
                    // the ribbon tab and ribbon context menu.
                    if (this.HostVersion.IndexOf("14.") == 0 || this.HostVersion.IndexOf("15.") == 0)
                    {
                        expCmdBar.UseForRibbon = false;
                        expCmdBar.Visible = false;

                        insCmdBar.UseForRibbon = false;
                        insCmdBar.Visible = false;

                        adxContextMenu.UseForRibbon = false;
                        adxContextMenu.Visible = false;

                        wordExcelCmdBar.UseForRibbon = false;
                        wordExcelCmdBar.Visible = false;
                    }

                    // For a version starting with 12., only the inspector bar is hidden; the
                    // explorer bar, classic context menu and Word/Excel bar stay.
                    if (this.HostVersion.IndexOf("12.") == 0)
                    {
                        insCmdBar.UseForRibbon = false;
                        insCmdBar.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                log(ex);

                // Reset again in case it was already set before the step that threw.
                isKPInit = false;
            }

            UpdateControls();
        }

        /// <summary>
        /// Only when the host is Outlook with a version string starting with 9., shows FOutlook2000
        /// modally unless the registry value WylaczKomunikatOT2K read through KPParams equals "1".
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            if (this.StartMode != AddinExpress.MSO.ADXStartMode.adxsmStartAfter)
            {
                try
                {
                    if (this.OutlookHost() != null)
                    {
                        if (this.HostVersion.IndexOf("9.") == 0)
                        {
                            if (KPParams.GetRegParam("WylaczKomunikatOT2K") != "1")
                            {
                                FOutlook2000 frm = new FOutlook2000();
                                frm.ShowDialog();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log(ex);
                }
            }
        }
        #endregion

        #region Outlook events
        /// <summary>
        /// Records the activated inspector only while canConnect is set. The as-cast yields null
        /// for anything that is not an Outlook inspector, and SaveMailFromInspector then does
        /// nothing.
        /// </summary>
        private void outlookEvents_InspectorActivate(object sender, object inspector, string folderName)
        {
            if (this.StartMode != AddinExpress.MSO.ADXStartMode.adxsmStartAfter)
            {
                try
                {
                    if (canConnect)
                    {
                        activeInspector = inspector as Outlook._Inspector;
                    }
                }
                catch (Exception ex)
                {
                    log(ex);

                    activeInspector = null;
                }
            }
        }

        /// <summary>
        /// The as-cast gives null for a non-explorer object, which disables the explorer save path
        /// until the next activation.
        /// </summary>
        private void outlookEvents_ExplorerActivate(object sender, object explorer)
        {
            if (this.StartMode != AddinExpress.MSO.ADXStartMode.adxsmStartAfter)
            {
                try
                {
                    activeExplorer = explorer as Outlook._Explorer;
                }
                catch (Exception ex)
                {
                    log(ex);

                    activeExplorer = null;
                }
            }
        }

        /// <summary>
        /// Clearing the reference means an explorer export only runs while an explorer is recorded
        /// as active.
        /// </summary>
        private void outlookEvents_ExplorerDeactivate(object sender, object explorer)
        {
            if (this.StartMode != AddinExpress.MSO.ADXStartMode.adxsmStartAfter)
            {
                activeExplorer = null;
            }
        }

        /// <summary>
        /// Counts the explorers still open. If the count is zero, or the collections could not be
        /// read and i stayed 0, canConnect is cleared. The collection wrappers are released in
        /// finally so their COM references are dropped at once rather than at garbage collection.
        /// </summary>
        private void outlookEvents_ExplorerClose(object sender, object explorer)
        {
            int i = 0;
            Outlook._Explorers expls = null;
            Outlook._Inspectors insps = null;

            try
            {
                insps = this.OutlookHost().Inspectors;
                expls = this.OutlookHost().Explorers;

                i = expls.Count;
            }
            catch (Exception ex)
            {
                log(ex);
            }
            finally
            {
                if (insps != null)
                {
                    Marshal.ReleaseComObject(insps);
                }
                if (expls != null)
                {
                    Marshal.ReleaseComObject(expls);
                }
            }

            if (i == 0)
            {
                canConnect = false;
            }
        }
        #endregion

        #region Co-classes
        /// <summary>
        /// Creates both KPCom objects only when either one is missing, so repeated calls reuse the
        /// existing pair. GetTypeFromProgID with throwOnError set throws when a ProgID is not
        /// registered. In that case both objects are cleared, the user sees an error box and the
        /// method returns false.
        /// </summary>
        private bool kpComConnect()
        {
            if (kpComInfo == null || kpComFunc == null)
            {
                try
                {
                    kpComInfoType = Type.GetTypeFromProgID("KPCom.KPInfo", true);
                    kpComFuncType = Type.GetTypeFromProgID("KPCom.KPFunc", true);

                    kpComInfo = Activator.CreateInstance(kpComInfoType);
                    kpComFunc = Activator.CreateInstance(kpComFuncType);
                }
                catch (Exception ex)
                {
                    log(ex);

                    kpComInfo = null;
                    kpComFunc = null;

                    MessageBox.Show("Biblioteka KPCom.dll programu Kancelaria Prawna nie jest zainstalowana! (" + ex.Message + ")", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    
                    return false;
                }
            }

            return (kpComInfo != null && kpComFunc != null) ? true : false;
        }

        /// <summary>
        /// Reads the SciezkaTemp property late-bound. A null or non-string result becomes an
        /// exception so it follows the same log-and-message path, and the method then returns an
        /// empty string, which keeps isKPInit false.
        /// </summary>
        private string getKPTempDir()
        {
            try
            {
                string s = kpComInfoType.InvokeMember("SciezkaTemp", BindingFlags.GetProperty, null, kpComInfo, null) as string;

                if (s == null)
                {
                    throw new Exception("Nie można pobrać ścieżki do katalogu tymczasowego Kancelarii Prawnej");
                }
                
                return s;
            }
            catch (Exception ex)
            {
                log(ex);

                // InvokeMember wraps an error raised inside the COM object in a
                // TargetInvocationException, so the inner message is the one that describes the
                // real failure.
                string ext = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;

                MessageBox.Show("Problem z określeniem ścieżki do katalogu tymczasowego programu Kancelaria Prawna! (" + ext + ")", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return "";
        }

        /// <summary>
        /// Same pattern as getKPTempDir for the Sciezka property, except the exception is only
        /// shown, not logged. isMailSavedByKP(string) calls it on every check, so a failure there
        /// also raises this message box during a mail export.
        /// </summary>
        private string getKPDir()
        {
            try
            {
                string s = kpComInfoType.InvokeMember("Sciezka", BindingFlags.GetProperty, null, kpComInfo, null) as string;

                if (s == null)
                {
                    throw new Exception("");
                }

                return s;
            }
            catch (Exception ex)
            {
                string ext = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;

                MessageBox.Show("Problem z określeniem ścieżki do głównego katalogu programu Kancelaria Prawna! (" + ext + ")", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return "";
        }

        /// <summary>
        /// Calls DodajMail with no arguments once the batch's KPOTMail_ files are in kpTempDir.
        /// Errors are logged and rethrown so the caller shows its message and clears the temporary
        /// files.
        /// </summary>
        private void addMailToKP()
        {
            try
            {
                kpComFuncType.InvokeMember("DodajMail", BindingFlags.InvokeMethod, null, kpComFunc, null);
            }
            catch (Exception ex)
            {
                log(ex);

                throw;
            }
        }

        /// <summary>
        /// Calls DodajDokument with no arguments after the KPDoc_ files are written. It logs and
        /// rethrows like addMailToKP, so the caller can clean up.
        /// </summary>
        private void addDocToKP()
        {
            try
            {
                kpComFuncType.InvokeMember("DodajDokument", BindingFlags.InvokeMethod, null, kpComFunc, null);
            }
            catch (Exception ex)
            {
                log(ex);

                throw;
            }
        }

        /// <summary>
        /// Passes the .bin path and the fixed name Mail.msg as the two arguments of SpakujPlikZip.
        /// saveMailFiles calls it only after the .msg copy and the size have already been taken
        /// from the .bin file.
        /// </summary>
        private void compressMailFile(string filePath)
        {
            try
            {
                object[] args = new object[2];
                args[0] = filePath;
                args[1] = "Mail.msg";

                kpComFuncType.InvokeMember("SpakujPlikZip", BindingFlags.InvokeMethod, null, kpComFunc, args);
            }
            catch (Exception ex)
            {
                log(ex);

                throw;
            }
        }
        #endregion

        #region Mail Functions
        /// <summary>
        /// Deletes every KPOTMail_ .inf, .bin and .msg file in kpTempDir, not just those of the
        /// current batch. Any failure, such as an empty kpTempDir that DirectoryInfo rejects, is
        /// only logged.
        /// </summary>
        private void clearKPTempDirMails()
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(kpTempDir);
                foreach (FileInfo fi in di.GetFiles("KPOTMail_*.inf")) { fi.Delete(); }
                foreach (FileInfo fi in di.GetFiles("KPOTMail_*.bin")) { fi.Delete(); }
                foreach (FileInfo fi in di.GetFiles("KPOTMail_*.msg")) { fi.Delete(); }
            }
            catch (Exception ex)
            {
                log(ex);
            }
        }

        /// <summary>
        /// Checks whether an EntryID appears as a whole line in KPOTAddin.ini under kpDir. A
        /// missing file gives false, and a read error is logged and also gives false. The
        /// comparison is exact and case-sensitive, so extra spaces on a line prevent a match.
        /// </summary>
        private bool isMailSavedByKP(string _EntryID)
        {
            bool result = false;

            try
            {
                // getKPDir is called here on each check, so every lookup makes a fresh COM call.
                string filePath = getKPDir() + "KPOTAddin.ini";
                if (!File.Exists(filePath))
                {
                    return false;
                }

                StreamReader sr = new StreamReader(filePath);

                string str;
                while ((str = sr.ReadLine()) != null)
                {
                    if (str == _EntryID)
                    {
                        result = true;
                        break;
                    }
                }

                sr.Close();
            }
            catch (Exception ex)
            {
                log(ex);
            }

            return result;
        }

        /// <summary>
        /// Looks up the SavedByKP user property on the item and treats the mail as saved when its
        /// value converts to the string "1". Both COM wrappers are released in finally whether or
        /// not the lookup succeeds.
        /// </summary>
        private bool isMailSavedByKP(Outlook.MailItem _mail)
        {
            bool result = false;
            Outlook.UserProperties props = null;
            Outlook.UserProperty prop = null;

            try
            {
                props = _mail.UserProperties;
                if (props != null)
                {
                    prop = props.Find("SavedByKP", true);
                    if (prop != null)
                    {
                        result = (prop.Value.ToString() == "1");
                    }
                }
            }
            catch (Exception ex)
            {
                log(ex);
            }
            finally
            {
                if (prop != null)
                {
                    Marshal.ReleaseComObject(prop);
                }

                if (props != null)
                {
                    Marshal.ReleaseComObject(props);
                }
            }

            return result;
        }

        /// <summary>
        /// With set true, adds SavedByKP as a yes/no user property and sets it to 1; with set
        /// false, finds and deletes it. Errors are only logged, so a failed flag change does not
        /// stop the export.
        /// </summary>
        private void setMailSavedByKP(Outlook.MailItem mailItem, bool set)
        {
            Outlook.UserProperties props = null;
            Outlook.UserProperty prop = null;

            try
            {
                props = mailItem.UserProperties;
                if (props != null)
                {
                    if (set)
                    {
                        prop = props.Add("SavedByKP", Outlook.OlUserPropertyType.olYesNo, null, null);
                        if (prop != null)
                        {
                            prop.Value = 1;
                        }
                    }
                    else
                    {
                        prop = props.Find("SavedByKP", true);
                        if (prop != null)
                        {
                            prop.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log(ex);
            }
            finally
            {
                if (prop != null)
                {
                    Marshal.ReleaseComObject(prop);
                }

                if (props != null)
                {
                    Marshal.ReleaseComObject(props);
                }
            }
        }

        /// <summary>
        /// Writes one mail of the batch as three files that share the next counter value: a .bin
        /// saved by Outlook in MSG format, a .msg copy of it, and an .inf with the mail's metadata.
        /// It then passes the .bin to compressMailFile. Any failure is logged and rethrown so the
        /// caller aborts and cleans up the batch.
        /// </summary>
        private void saveMailFiles(Outlook.MailItem _mail)
        {
            try
            {
                // A mail without an EntryID is saved first so Outlook assigns one. That EntryID
                // goes into the .inf file and is the value isMailSavedByKP(string) compares
                // against.
                if (string.IsNullOrEmpty(_mail.EntryID))
                {
                    _mail.Save();
                }

                // The first mail of a batch gets 000000 and the next gets 000001, because the
                // previous string is parsed back to an int, incremented and formatted as six
                // zero-padded digits.
                if (mailCounter == "")
                {
                    mailCounter = "000000";
                }
                else
                {
                    mailCounter = string.Format("{0:000000}", Convert.ToInt32(mailCounter) + 1);
                }

                string datFilePath = kpTempDir + "KPOTMail_" + mailCounter + ".inf";
                string binFilePath = kpTempDir + "KPOTMail_" + mailCounter + ".bin";
                string msgFilePath = kpTempDir + "KPOTMail_" + mailCounter + ".msg";

                // The flag is set only around SaveAs, so the written MSG file carries SavedByKP.
                // The finally removes it from the live item even if SaveAs throws.
                try
                {
                    setMailSavedByKP(_mail, true);
                    _mail.SaveAs(binFilePath, Outlook.OlSaveAsType.olMSG);
                }
                finally
                {
                    setMailSavedByKP(_mail, false);
                }

                // The .msg copy and the size are both taken before compressMailFile runs, so they
                // describe the MSG file exactly as Outlook wrote it.
                File.Copy(binFilePath, msgFilePath, true);

                FileInfo infoMail = new FileInfo(binFilePath);
                long lenMail = infoMail.Length;

                // Date parts are not zero-padded: month 3 and hour 9 come out as 3 and 9, giving
                // the form year-3-day_9-minute-second.
                string tmpMailDate = _mail.ReceivedTime.Year.ToString() + "-" + _mail.ReceivedTime.Month.ToString() + "-" + _mail.ReceivedTime.Day.ToString() + "_" + _mail.ReceivedTime.Hour.ToString() + "-" + _mail.ReceivedTime.Minute.ToString() + "-" + _mail.ReceivedTime.Second.ToString();

                compressMailFile(binFilePath);

                // Only the first recipient's display name is stored, with " ..." appended when
                // there are more. Three recipients whose first is Name give "Name ...", and an
                // empty first name leaves the field empty.
                string adr = "";
                if (_mail.Recipients.Count > 0)
                {
                    Outlook.AddressEntry addr = null;
                    try
                    {
                        addr = _mail.Recipients.Item(1).AddressEntry;
                        if (addr != null && !string.IsNullOrEmpty(addr.Name))
                        {
                            adr += addr.Name;
                            if (_mail.Recipients.Count > 1)
                            {
                                adr += " ...";
                            }
                        }
                    }
                    finally
                    {
                        if (addr != null)
                        {
                            Marshal.ReleaseComObject(addr);
                        }
                    }
                }
                saveMailDatFile(datFilePath, _mail.EntryID, tmpMailDate, lenMail.ToString(), adr, _mail.SenderName, _mail.Subject);
            }
            catch (Exception ex)
            {
                log(ex);

                throw;
            }
        }

        /// <summary>
        /// Overwrites the .inf file in Windows code page 1250 with six lines in a fixed order:
        /// EntryID, date, size in bytes, recipients, sender name and subject.
        /// </summary>
        private void saveMailDatFile(string _filePath, string _entryID, string _mailDate, string _mailSize, string _recipients, string _senderName, string _subject)
        {
            try
            {
                System.Text.Encoding eEncoding = System.Text.Encoding.GetEncoding(1250);
                using (StreamWriter sw = new StreamWriter(_filePath, false, eEncoding))
                {
                    sw.WriteLine(_entryID);
                    sw.WriteLine(_mailDate);
                    sw.WriteLine(_mailSize);
                    sw.WriteLine(_recipients);
                    sw.WriteLine(_senderName);
                    sw.WriteLine(_subject);

                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                log(ex);

                throw;
            }
        }

        /// <summary>
        /// Exports every MailItem in the active explorer's selection as one batch. Already-saved
        /// mails and non-mail items each produce a message box and are skipped; the rest go through
        /// saveMailFiles. addMailToKP runs once, and only if at least one mail was written. Any
        /// exception aborts the remaining items, shows an error and deletes all KPOTMail_ files in
        /// kpTempDir.
        /// </summary>
        private void SaveMailFromExplorer()
        {
            if (this.StartMode != AddinExpress.MSO.ADXStartMode.adxsmStartAfter && isKPInit && activeExplorer != null)
            {
                try
                {
                    // Reset so the batch numbers its files from 000000.
                    mailCounter = "";

                    Outlook.Selection selection = null;

                    object item = null;
                    Outlook.MailItem mail = null;

                    try
                    {
                        // A failed Selection read is swallowed and then reported as an empty
                        // selection.
                        try
                        {
                            selection = activeExplorer.Selection;
                        }
                        catch
                        {
                        }

                        if (selection != null && selection.Count > 0)
                        {
                            int cnt = 0;
                            // Outlook collections are 1-based, so i runs from 1 through Count
                            // inclusive.
                            for (int i = 1; i <= selection.Count; i++)
                            {
                                try
                                {
                                    item = selection.Item(i);
                                    if (item != null && item is Outlook.MailItem)
                                    {
                                        mail = item as Outlook.MailItem;
                                        if (mail != null)
                                        {
                                            // Two checks are made: the EntryID list in
                                            // KPOTAddin.ini and the SavedByKP property on the
                                            // item.
                                            if (isMailSavedByKP(mail.EntryID) || isMailSavedByKP(mail))
                                            {
                                                MessageBox.Show("E-Mail został już zapisany w Kancelarii Prawnej", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                            }
                                            else
                                            {
                                                saveMailFiles(mail);
                                                cnt++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show("Wybrany obiekt nie jest E-Mailem!", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                                finally
                                {
                                    // Each item is released inside the loop so its COM reference
                                    // is not held until the batch ends.
                                    if (mail != null)
                                    {
                                        Marshal.ReleaseComObject(mail);
                                    }
                                    if (item != null)
                                    {
                                        Marshal.ReleaseComObject(item);
                                    }
                                }
                            }

                            if (cnt > 0)
                            {
                                addMailToKP();
                            }
                        }
                        else
                        {
                            MessageBox.Show("Nie zaznaczono żadnych E-Maili!", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    finally
                    {
                        if (selection != null)
                        {
                            Marshal.ReleaseComObject(selection);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log(ex);

                    string ext = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
                    MessageBox.Show("Problem z dodaniem E-Maila do programu Kancelaria Prawna! (" + ext + ")", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    clearKPTempDirMails();
                }
            }
        }

        /// <summary>
        /// Single-item variant for the open inspector. The current item is exported only if it is a
        /// MailItem not yet marked as saved, and addMailToKP follows at once. A non-mail item is
        /// ignored without a message, unlike the explorer path, which shows an error.
        /// </summary>
        private void SaveMailFromInspector()
        {
            if (this.StartMode != AddinExpress.MSO.ADXStartMode.adxsmStartAfter && isKPInit && activeInspector != null)
            {
                try
                {
                    mailCounter = "";

                    object item = null;

                    try
                    {
                        item = activeInspector.CurrentItem;
                        if (item is Outlook.MailItem)
                        {
                            Outlook.MailItem mail = null;
                            try
                            {
                                mail = item as Outlook.MailItem;
                                if (mail != null)
                                {
                                    if (isMailSavedByKP(mail.EntryID) || isMailSavedByKP(mail))
                                    {
                                        MessageBox.Show("E-Mail został już zapisany w Kancelarii Prawnej", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                    else
                                    {
                                        saveMailFiles(mail);
                                        addMailToKP();
                                    }
                                }
                            }
                            finally
                            {
                                if (mail != null)
                                {
                                    Marshal.ReleaseComObject(mail);
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (item != null)
                        {
                            Marshal.ReleaseComObject(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log(ex);

                    string ext = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
                    MessageBox.Show("Problem z dodaniem E-Maila do programu Kancelaria Prawna! (" + ext + ")", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    clearKPTempDirMails();
                }
            }
        }
        #endregion

        #region Doc Functions
        /// <summary>
        /// Removes all KPDoc_ .inf and .bin files in kpTempDir and only logs a failure.
        /// </summary>
        private void clearKPTempDirDocs()
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(kpTempDir);
                foreach (FileInfo fi in di.GetFiles("KPDoc_*.inf")) { fi.Delete(); }
                foreach (FileInfo fi in di.GetFiles("KPDoc_*.bin")) { fi.Delete(); }
            }
            catch (Exception ex)
            {
                log(ex);
            }
        }

        /// <summary>
        /// Writes the two-line .inf for a document in code page 1250: the original full path first,
        /// then the file name.
        /// </summary>
        private void saveWordExcelDatFile(string _filePath, string _docFilePath, string _docFileName)
        {
            try
            {
                System.Text.Encoding eEncoding = System.Text.Encoding.GetEncoding(1250);
                using (StreamWriter sw = new StreamWriter(_filePath, false, eEncoding))
                {
                    sw.WriteLine(_docFilePath);
                    sw.WriteLine(_docFileName);

                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                log(ex);

                throw;
            }
        }

        /// <summary>
        /// Exports a Word document. An empty Path means it was never saved to disk, so the user is
        /// asked to save it and false is returned without calling addDocToKP. Otherwise pending
        /// changes are saved, the document is saved again as KPDoc_000000.bin in its own format,
        /// the .inf is written and the document is closed.
        /// </summary>
        private bool saveWordFile(Word.Document _doc)
        {
            try
            {
                if (string.IsNullOrEmpty(_doc.Path))
                {
                    MessageBox.Show("Przed dodaniem do Kancelarii Prawnej dokument musi zostać najpierw zapisany.", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                if (_doc.Saved == false)
                {
                    _doc.Save();
                }

                // The counter is fixed, so each export overwrites the previous KPDoc_000000 files
                // and one document is handled per call.
                string tmpCounter = "000000";

                string datFilePath = kpTempDir + "KPDoc_" + tmpCounter + ".inf";
                string binFilePath = kpTempDir + "KPDoc_" + tmpCounter + ".bin";

                // Name and FullName are read before SaveAs because Word's SaveAs rebinds the open
                // document to the new file, after which they would point to the .bin copy.
                string docName = _doc.Name;
                string docFilePath = _doc.FullName;

                Object targetFilepath = binFilePath;
                Object format = _doc.SaveFormat;
                Object lockComments = false;
                Object password = "";
                Object addToRecentFiles = false;
                Object writePassword = "";
                Object readOnlyRecommended = false;
                Object embedTrueTypeFonts = false;
                Object saveNativePictureFormat = true;
                Object saveFormsData = false;
                Object saveAsAOCELetter = false;

                // Word's SaveAs takes every optional argument by reference, which is why each one
                // is held in an object local.
                _doc.SaveAs(ref targetFilepath, ref format, ref lockComments, ref password, ref addToRecentFiles, ref writePassword, ref readOnlyRecommended, ref embedTrueTypeFonts, ref saveNativePictureFormat, ref saveFormsData, ref saveAsAOCELetter);

                saveWordExcelDatFile(datFilePath, docFilePath, docName);

                Object saveChanges = Word.WdSaveOptions.wdDoNotSaveChanges;
                Object format2 = Word.WdOriginalFormat.wdOriginalDocumentFormat;
                Object routeDocument = false;
                // Closing with wdDoNotSaveChanges leaves the original file as saved above. Because
                // the open document is now bound to the .bin file, its window closes after the
                // export.
                _doc.Close(ref saveChanges, ref format2, ref routeDocument);
            }
            catch (Exception ex)
            {
                log(ex);

                throw;
            }

            return true;
        }

        /// <summary>
        /// Reads ActiveDocument before the StartMode and isKPInit checks. With a document and an
        /// initialized connection it writes the files and calls addDocToKP; on any error it shows a
        /// message and deletes the KPDoc_ files.
        /// </summary>
        private void SaveWord()
        {
            Word.Document doc = this.WordHost().ActiveDocument;

            if (this.StartMode != AddinExpress.MSO.ADXStartMode.adxsmStartAfter && isKPInit && doc != null)
            {
                try
                {
                    if (saveWordFile(doc))
                    {
                        addDocToKP();
                    }
                }
                catch (Exception ex)
                {
                    log(ex);

                    string ext = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
                    MessageBox.Show("Problem z dodaniem dokumentu do programu Kancelaria Prawna! (" + ext + ")", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    clearKPTempDirDocs();
                }
            }
        }

        /// <summary>
        /// Same flow as saveWordFile for a workbook. It requires a saved path, saves pending
        /// changes and saves a copy as KPDoc_000000.bin in the workbook's own FileFormat. It then
        /// writes the .inf from the name and full path read beforehand and closes the workbook
        /// without saving.
        /// </summary>
        private bool saveExcelFile(Excel.Workbook _book)
        {
            try
            {
                if (string.IsNullOrEmpty(_book.Path))
                {
                    MessageBox.Show("Przed dodaniem do Kancelarii Prawnej dokument musi zostać najpierw zapisany.", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                if (_book.Saved == false)
                {
                    _book.Save();
                }

                string tmpCounter = "000000";

                string datFilePath = kpTempDir + "KPDoc_" + tmpCounter + ".inf";
                string binFilePath = kpTempDir + "KPDoc_" + tmpCounter + ".bin";

                string docName = _book.Name;
                string docFilePath = _book.FullName;

                object targetFilepath = binFilePath;
                object fileFormat = _book.FileFormat;
                object password = "";
                object writeResPassword = "";
                object readOnlyRecommended = false;
                object createBackup = false;
                Excel.XlSaveAsAccessMode accessMode = Excel.XlSaveAsAccessMode.xlNoChange;
                object conflictResolution =  Excel.XlSaveConflictResolution.xlLocalSessionChanges;
                object addToMru = false;
                object textcodePage = null;
                object textVisualLayout = null;

                _book.SaveAs(targetFilepath, fileFormat, password, writeResPassword, readOnlyRecommended, createBackup, accessMode, conflictResolution, addToMru, textcodePage, textVisualLayout);
                    
                saveWordExcelDatFile(datFilePath, docFilePath, docName);

                object saveChanges = false;
                object format2 = "";
                object routeDocument = false;
                _book.Close(saveChanges, format2, routeDocument);
            }
            catch (Exception ex)
            {
                log(ex);

                throw;
            }

            return true;
        }

        /// <summary>
        /// Excel counterpart of SaveWord, using the active workbook and the same cleanup of KPDoc_
        /// files on failure.
        /// </summary>
        private void SaveExcel()
        {
            Excel.Workbook book = this.ExcelHost().ActiveWorkbook;

            if (this.StartMode != AddinExpress.MSO.ADXStartMode.adxsmStartAfter && isKPInit && book != null)
            {
                try
                {
                    if (saveExcelFile(book))
                    {
                        addDocToKP();
                    }
                }
                catch (Exception ex)
                {
                    log(ex);

                    string ext = (ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
                    MessageBox.Show("Problem z dodaniem dokumentu do programu Kancelaria Prawna! (" + ext + ")", "Pasek narzędzi Kancelarii Prawnej", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    clearKPTempDirDocs();
                }
            }
        }
        #endregion

        #region Control Event Handler
        /// <summary>
        /// Shared by the ribbon tab button in every host. In Outlook the control context decides
        /// the source: an Inspector goes to the inspector path, an Explorer or MailItem goes to the
        /// explorer path, and any other context does nothing. Outside Outlook, Word is tried before
        /// Excel.
        /// </summary>
        private void btnRibbonOnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (OutlookHost() != null)
            {
                if (control.Context is Outlook.Inspector)
                {
                    this.SaveMailFromInspector();
                    return;
                }
                
                if (control.Context is Outlook.Explorer || control.Context is Outlook.MailItem)
                {
                    this.SaveMailFromExplorer();
                    return;
                }
            }
            else
            {
                if (this.WordHost() != null)
                {
                    this.SaveWord();
                }
                else
                if (this.ExcelHost() != null)
                {
                    this.SaveExcel();
                }
            }
        }

        /// <summary>
        /// The ribbon context menu always exports the explorer selection, and only when the host is
        /// Outlook.
        /// </summary>
        private void btnRibbonExpOnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (OutlookHost() != null)
            {
                this.SaveMailFromExplorer();
            }
        }

        /// <summary>
        /// Shared by the explorer toolbar button and the classic context menu button.
        /// </summary>
        private void btnExpContexMenuAddMail_Click(object sender) 
        {
            if (OutlookHost() != null)
            {
                this.SaveMailFromExplorer();
            }
        }

        /// <summary>
        /// The inspector toolbar button exports only the item open in the active inspector.
        /// </summary>
        private void btnInsCmdBarAddMail_Click(object sender) 
        {
            if (OutlookHost() != null)
            {
                this.SaveMailFromInspector();
            }
        }

        /// <summary>
        /// The Word/Excel toolbar button picks the save path by host, Word first.
        /// </summary>
        private void btnWordExcelCmdBar_Click(object sender)
        {
            if (this.WordHost() != null)
            {
                this.SaveWord();
            }
            else
            if (this.ExcelHost() != null)
            {
                this.SaveExcel();
            }
        }
        #endregion

        /// <summary>
        /// Copies isKPInit onto all six buttons. It is called at the end of
        /// AddinModule_AddinInitialize, so the buttons keep that state for the session.
        /// </summary>
        private void UpdateControls() 
        {
            btnExpCmdBarAddMail.Enabled = isKPInit;
            btnInsCmdBarAddMail.Enabled = isKPInit;
            btnContextMenu.Enabled = isKPInit;
            btnRibbonContextMenu.Enabled = isKPInit;
            btnRibbonToolbar.Enabled = isKPInit;
            btnWordExcelCmdBar.Enabled = isKPInit;
        }

        /// <summary>
        /// Appends the inner exception message when there is one, otherwise the exception's own
        /// message, followed by =---= and a blank line. The log is KPOTAddin.log in kpDir, or in
        /// c:\ while kpDir is still empty. Every error inside is swallowed, so logging never
        /// replaces the exception being handled.
        /// </summary>
        private void log(Exception _ex)
        {
            try
            {
                System.Text.Encoding eEncoding = System.Text.Encoding.GetEncoding(1250);
                using (StreamWriter sw = new StreamWriter(((kpDir == "") ? @"c:\" : kpDir) + @"KPOTAddin.log", true, eEncoding))
                {
                    string ext = (_ex.InnerException != null) ? _ex.InnerException.Message : _ex.Message;

                    sw.WriteLine(ext);
                    sw.WriteLine(@"=---=");
                    sw.WriteLine(@"");

                    sw.Flush();
                    sw.Close();
                }
            }
            catch
            {
            }   
        }
    }
}
