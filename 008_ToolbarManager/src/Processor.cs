/*
 * Shows or hides the standard list toolbar menus, and chosen items inside them, on whatever page
 * this web part is placed on. Eighteen shared, tool-pane-editable boolean properties hold the
 * choices. In OnPreRender the part walks the page's whole control tree recursively and finds the
 * New, Upload, Actions and Settings menu controls by comparing their ToString text with full type
 * names. It then copies each property onto the matching menu's Visible flag or onto the Visible
 * flag of a menu item fetched by id. Each assignment is wrapped on its own, so a menu or item
 * missing from a given list leaves the other settings in force.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace ToolbarManager
{
    /// <summary>
    /// Processor class used to implement web part.
    /// </summary>
    public class Processor : System.Web.UI.WebControls.WebParts.WebPart
    {
        #region private variables
        /// <summary>
        /// Backing fields for the eighteen properties below. Each starts true, so a newly added
        /// part leaves every toolbar unchanged until an editor clears a checkbox.
        /// </summary>
        private bool showNewMenu = true;
        private bool showNewFolder = true;
        private bool showUploadMenu = true;
        private bool showUploadUpload = true;
        private bool showUploadMultipleUpload = true;
        private bool showActionsMenu = true;
        private bool showActionsEditInGridButton = true;
        private bool showActionsOpenInExplorer = true;
        private bool showActionsOfflineButton = true;
        private bool showActionsExportToSpreadsheet = true;
        private bool showActionsExportToDatabase = true;
        private bool showActionsViewRSS = true;
        private bool showActionsSubscribeButton = true;
        private bool showSettingsMenu = true;
        private bool showSettingsAddColumn = true;
        private bool showSettingsAddView = true;
        private bool showSettingsAddQuestion = true;
        private bool showSettingsListSettings = true;
        #endregion

        #region constants
        /// <summary>
        /// Full type names matched case-insensitively against control.ToString(). A control class
        /// that keeps Object's ToString returns exactly its namespace-qualified name, so a subclass
        /// or a differently named control is not matched.
        /// </summary>
        private const string MENU_CONTROL_NEW = "Microsoft.SharePoint.WebControls.NewMenu";
        private const string MENU_CONTROL_UPLOAD = "Microsoft.SharePoint.WebControls.UploadMenu";
        private const string MENU_CONTROL_ACTIONS = "Microsoft.SharePoint.WebControls.ActionsMenu";
        private const string MENU_CONTROL_SETTINGS = "Microsoft.SharePoint.WebControls.SettingsMenu";

        /// <summary>
        /// Item ids passed to GetMenuItem. Each id is paired with exactly one Show property in
        /// ExamineControls, and a wrong id only fails silently inside its try block.
        /// </summary>
        private const string MENU_ID_NEW = "New0";
        private const string MENU_ID_NEWFOLDER = "NewFolder";
        private const string MENU_ID_UPLOADDOCUMENT = "Upload";
        private const string MENU_ID_UPLOADMULTIPLE = "MultipleUpload";
        private const string MENU_ID_DATASHEET = "EditInGridButton";
        private const string MENU_ID_EXPLORER = "OpenInExplorer";
        private const string MENU_ID_OUTLOOK = "OfflineButton";
        private const string MENU_ID_SPREADSHEET = "ExportToSpreadsheet";
        private const string MENU_ID_DATABASE = "ExportToDatabase";
        private const string MENU_ID_RSS = "ViewRSS";
        private const string MENU_ID_ALERT = "SubscribeButton";
        private const string MENU_ID_COLUMN = "AddColumn";
        private const string MENU_ID_VIEW = "AddView";
        private const string MENU_ID_SETTINGS = "ListSettings";
        private const string MENU_ID_QUESTIONS = "AddQuestion";

        #endregion

        #region web part properties

        /// <summary>
        /// Shared personalization scope stores one value for every user of the page. WebBrowsable
        /// puts it in the tool pane as a checkbox labelled by WebDisplayName; the same attribute
        /// set repeats on every property below.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'New' Menu")]
        public bool ShowNewMenu
        {
            get { return showNewMenu; }
            set { showNewMenu = value; }
        }

        /// <summary>
        /// Only has a visible effect while the New menu itself is shown, because hiding a parent
        /// control also stops its child items from rendering.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'New Folder' Menu Item")]
        public bool ShowNewFolder
        {
            get { return showNewFolder; }
            set { showNewFolder = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Upload' Menu")]
        public bool ShowUploadMenu
        {
            get { return showUploadMenu; }
            set { showUploadMenu = value; }
        }

        /// <summary>
        /// Applies only to the Upload menu's single-document item; the multiple-upload item has its
        /// own flag.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Upload Document' Menu Item")]
        public bool ShowUploadUpload
        {
            get { return showUploadUpload; }
            set { showUploadUpload = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Upload Multiple Documents' Menu Item")]
        public bool ShowUploadMultipleUpload
        {
            get { return showUploadMultipleUpload; }
            set { showUploadMultipleUpload = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Actions' Menu")]
        public bool ShowActionsMenu
        {
            get { return showActionsMenu; }
            set { showActionsMenu = value; }
        }

        /// <summary>
        /// This flag and the following Actions item flags are independent of one another. Clearing
        /// one hides just that item, provided the Actions menu itself is shown.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Edit in Datasheet' Menu Item")]
        public bool ShowActionsEditInGridButton
        {
            get { return showActionsEditInGridButton; }
            set { showActionsEditInGridButton = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Open with Windows Explorer' Menu Item")]
        public bool ShowActionsOpenInExplorer
        {
            get { return showActionsOpenInExplorer; }
            set { showActionsOpenInExplorer = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Connect to Outlook' Menu Item")]
        public bool ShowActionsOfflineButton
        {
            get { return showActionsOfflineButton; }
            set { showActionsOfflineButton = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Export to Spreadsheet' Menu Item")]
        public bool ShowActionsExportToSpreadsheet
        {
            get { return showActionsExportToSpreadsheet; }
            set { showActionsExportToSpreadsheet = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Open with Access' Menu Item")]
        public bool ShowActionsExportToDatabase
        {
            get { return showActionsExportToDatabase; }
            set { showActionsExportToDatabase = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'View RSS Feed' Menu Item")]
        public bool ShowActionsViewRSS
        {
            get { return showActionsViewRSS; }
            set { showActionsViewRSS = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Alert Me' Menu Item")]
        public bool ShowActionsSubscribeButton
        {
            get { return showActionsSubscribeButton; }
            set { showActionsSubscribeButton = value; }
        }

        /// <summary>
        /// When false, the whole Settings menu is hidden whatever the four Settings item flags say.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show Settings Menu")]
        public bool ShowSettingsMenu
        {
            get { return showSettingsMenu; }
            set { showSettingsMenu = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Create Column' Menu Item")]
        public bool ShowSettingsAddColumn
        {
            get { return showSettingsAddColumn; }
            set { showSettingsAddColumn = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Create View' Menu Item")]
        public bool ShowSettingsAddView
        {
            get { return showSettingsAddView; }
            set { showSettingsAddView = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'Add Questions' Menu Item")]
        public bool ShowSettingsAddQuestion
        {
            get { return showSettingsAddQuestion; }
            set { showSettingsAddQuestion = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [WebDisplayName("Show 'List Settings' Menu Item")]
        public bool ShowSettingsListSettings
        {
            get { return showSettingsListSettings; }
            set { showSettingsListSettings = value; }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor.
        /// Do nothing, WebPart class and WebControl does necessary processing.
        /// </summary>
        public Processor() 
        {
        }

        #endregion

        #region WebPart overrides

        /// <summary>
        /// Toolbars created by list views already exist in the tree by prerender, and Visible
        /// changes made here still affect this request's rendered output.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // The base call comes first so the web part's standard prerender handling still runs.
            base.OnPreRender(e);
            // Starting from Page.Controls rather than this part's parent reaches toolbars anywhere
            // on the page, not just those next to this web part.
            foreach (Control control in Page.Controls)
            {
                ExamineControls(control);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Depth-first walk of the control tree below parentControl. Work grows with the number of
        /// controls on the page, and recursion depth equals the tree's depth.
        /// </summary>
        private void ExamineControls(Control parentControl)
        {
            foreach (Control control in parentControl.Controls)
            {
                // Children are visited before the control itself is tested. Each branch below
                // touches only its own menu, so this order does not change the outcome.
                ExamineControls(control);
                // Upper-casing both sides makes the comparison case-insensitive. The cast on the
                // next line assumes that a matching name means the control really is that menu
                // type.
                if (control.ToString().ToUpper() == MENU_CONTROL_NEW.ToUpper())
                {
                    NewMenu newMenu = (Microsoft.SharePoint.WebControls.NewMenu)control;
                    // Each assignment has its own empty catch. An exception, for example from an
                    // item id this menu lacks, skips only that one setting and never stops the
                    // page.
                    try
                    {
                        newMenu.Visible = ShowNewMenu;
                    }
                    catch { }
                    // Item visibility is set even when the menu is hidden. If the menu is later
                    // shown again, each item follows its own flag.
                    try
                    {
                        newMenu.GetMenuItem(MENU_ID_NEWFOLDER).Visible = ShowNewFolder;
                    }
                    catch { }
                }

                // Upload menu: one flag for the menu and one for each of its two items.
                if (control.ToString().ToUpper() == MENU_CONTROL_UPLOAD.ToUpper())
                {
                    UploadMenu uploadMenu = (Microsoft.SharePoint.WebControls.UploadMenu)control;
                    try
                    {
                        uploadMenu.Visible = ShowUploadMenu;
                    }
                    catch { }
                    try
                    {
                        // For example, ShowUploadMenu true and ShowUploadUpload false give a
                        // visible Upload menu without the single-document item, while multiple
                        // upload still follows its own flag.
                        uploadMenu.GetMenuItem(MENU_ID_UPLOADDOCUMENT).Visible = ShowUploadUpload;
                    }
                    catch { }
                    try
                    {
                        uploadMenu.GetMenuItem(MENU_ID_UPLOADMULTIPLE).Visible = ShowUploadMultipleUpload;
                    }
                    catch { }
                }

                // Actions menu: the menu flag plus seven item flags, each applied independently.
                if (control.ToString().ToUpper() == MENU_CONTROL_ACTIONS.ToUpper())
                {
                    ActionsMenu actionsMenu = (Microsoft.SharePoint.WebControls.ActionsMenu)control;
                    try
                    {
                        actionsMenu.Visible = ShowActionsMenu;
                    }
                    catch { }
                    try
                    {
                        // The datasheet, explorer, Outlook, spreadsheet, Access, RSS and alert
                        // items are tried in turn. A list that lacks one of them, such as a list
                        // with no RSS item, skips only that assignment.
                        actionsMenu.GetMenuItem(MENU_ID_DATASHEET).Visible = ShowActionsEditInGridButton;
                    }
                    catch { }
                    try
                    {
                        actionsMenu.GetMenuItem(MENU_ID_EXPLORER).Visible = ShowActionsOpenInExplorer;
                    }
                    catch { }
                    try
                    {
                        actionsMenu.GetMenuItem(MENU_ID_OUTLOOK).Visible = ShowActionsOfflineButton;
                    }
                    catch { }
                    try
                    {
                        actionsMenu.GetMenuItem(MENU_ID_SPREADSHEET).Visible = ShowActionsExportToSpreadsheet;
                    }
                    catch { }
                    try
                    {
                        actionsMenu.GetMenuItem(MENU_ID_DATABASE).Visible = ShowActionsExportToDatabase;
                    }
                    catch { }
                    try
                    {
                        actionsMenu.GetMenuItem(MENU_ID_RSS).Visible = ShowActionsViewRSS;
                    }
                    catch { }
                    try
                    {
                        actionsMenu.GetMenuItem(MENU_ID_ALERT).Visible = ShowActionsSubscribeButton;
                    }
                    catch { }
                }

                // Settings menu: the menu flag plus four item flags.
                if (control.ToString().ToUpper() == MENU_CONTROL_SETTINGS.ToUpper())
                {
                    SettingsMenu settingsMenu = (Microsoft.SharePoint.WebControls.SettingsMenu)control;
                    try
                    {
                        settingsMenu.Visible = ShowSettingsMenu;
                    }
                    catch { }
                    try
                    {
                        // The Create Column, Create View and List Settings items are set in turn,
                        // each inside its own try block.
                        settingsMenu.GetMenuItem(MENU_ID_COLUMN).Visible = ShowSettingsAddColumn;
                    }
                    catch { }
                    try
                    {
                        settingsMenu.GetMenuItem(MENU_ID_VIEW).Visible = ShowSettingsAddView;
                    }
                    catch { }
                    try
                    {
                        settingsMenu.GetMenuItem(MENU_ID_SETTINGS).Visible = ShowSettingsListSettings;
                    }
                    catch { }
                    try
                    {
                        // The Add Questions id is tried on every Settings menu. On lists without
                        // that item the failure is absorbed by the catch, and the other Settings
                        // choices stay in effect.
                        settingsMenu.GetMenuItem(MENU_ID_QUESTIONS).Visible = ShowSettingsAddQuestion;
                    }
                    catch { }
                }
            }
        }

        #endregion
    }
}
