/*
 * Shows one web.config modification whose fields arrive on the query string from the grid link on
 * ManageConfigMods.aspx, and lets a site administrator delete it. btnDelete_OnClick rebuilds an
 * SPWebConfigModification from the text boxes. If the collection of the web application named by
 * WebApp contains it, the handler removes it, saves and applies the change, then returns to the
 * manage page. Errors and a missing match are shown in lblMessage instead.
 */
using System;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint; // Core library
using Microsoft.SharePoint.WebControls; // New SharePoint Controls (typically used in _layouts pages)
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

namespace ManageConfigMods
{
    public partial class DisplayConfigMod : LayoutsPageBase
    {
       
        protected string PageTitle;
        protected string PageTitleInArea;
        protected string PageDescription;

        protected override bool RequireSiteAdministrator
        {
            get
            {
                return true;
            }
        }
        // Data entry controls
        protected System.Web.UI.WebControls.Label lblMessage = null;
        protected InputFormTextBox txtName;
        protected InputFormTextBox txtPath;
        protected InputFormTextBox txtValue;
        protected InputFormTextBox txtOwner;
        protected InputFormTextBox txtSequence;
        protected InputFormTextBox txtType;
        protected Button btnDelete;
        protected Button btnCancel;

        /// <summary>
        /// Fills the boxes from the query string on every request, postbacks included, so the
        /// delete handler, which runs after Load, works from the query string values; Value arrives
        /// already decoded from the URL-encoded form the manage page wrote.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                PageTitle = "Web Configuration Modification";
                PageTitleInArea = "Web Configuration Modification: " + this.Request.QueryString["Name"];
                PageDescription = "Use this page to view details of the selected modification";
                this.txtName.Text = Request.QueryString["Name"];
                this.txtPath.Text = Request.QueryString["Path"];
                this.txtValue.Text = Request.QueryString["Value"];
                this.txtOwner.Text = Request.QueryString["Owner"];
                this.txtSequence.Text = Request.QueryString["Sequence"];
                this.txtType.Text = Request.QueryString["Type"];

            }
            catch (Exception Ex)
            {
                this.lblMessage.Text = Ex.Message;
            }
        }

        /// <summary>
        /// The rebuilt object has to match an entry in the collection for Contains and Remove to
        /// find it, so every field is copied from the values the grid link carried.
        /// </summary>
        public void btnDelete_OnClick(object sender, EventArgs e)
        {
            bool _clear = true;
            try
            {
                SPWebConfigModification configMod = new SPWebConfigModification(this.txtName.Text, this.txtPath.Text);
                configMod.Value = this.txtValue.Text;
                configMod.Owner = this.txtOwner.Text;
                try
                {
                    // A missing or non-numeric Sequence is swallowed here, leaving Sequence unset
                    // by this code.
                    configMod.Sequence = UInt32.Parse(this.txtSequence.Text);
                }
                catch { }
                // The expected texts are the lowercased enum names, matching the Type column the
                // manage page fills with config.Type.ToString(); for example EnsureChildNode
                // arrives and becomes ensurechildnode.
                switch (this.txtType.Text.ToLower().Trim())
                {
                    case "ensureattribute":
                        configMod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute;
                        break;
                    case "ensurechildnode":
                        configMod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
                        break;
                    case "ensuresection":
                        configMod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureSection;
                        break;
                }

                // A missing or malformed WebApp value throws here and is shown in lblMessage.
                Guid webAppID = new Guid(Request.QueryString["WebApp"]);
                SPWebApplication webApp = SPContext.Current.Site.WebApplication.WebService.WebApplications[webAppID];
                if (webApp.WebConfigModifications.Contains(configMod))
                {
                    webApp.WebConfigModifications.Remove(configMod);
                    // Saving before applying lets the farm rewrite the web.config files without
                    // the removed entry.
                    webApp.Update();
                    webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                }
                else
                {
                    this.lblMessage.Text = "Modification not found in collection.";
                    _clear = false;
                }

            }
            catch (Exception Ex)
            {
                this.lblMessage.Text = Ex.Message;
                _clear = false;
            }
            // Redirects only after a successful removal; otherwise the message stays visible.
            if (_clear == true)
            {
                SPUtility.Redirect("/_admin/ManageConfigMods/ManageConfigMods.aspx", SPRedirectFlags.Static, HttpContext.Current);
            }
        }

        public void btnCancel_OnClick(object sender, EventArgs e)
        {
            SPUtility.Redirect("/_admin/ManageConfigMods/ManageConfigMods.aspx", SPRedirectFlags.Static, HttpContext.Current);
        }

    }
}
