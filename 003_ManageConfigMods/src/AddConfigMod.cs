/*
 * Lets a site administrator add one web.config modification to a chosen web application.
 * btnOK_OnClick checks every field, test-parses the Value for two of the type choices, and builds
 * an SPWebConfigModification. If the web application's collection does not already contain it, the
 * handler adds it, saves the web application and applies the farm's modifications. Any failure is
 * shown in lblMessage and keeps the user on the page, while success and Cancel both return to
 * ManageConfigMods.aspx. The target web application comes from the WebApp query string that the
 * manage page puts on its Add link.
 */
using System;
using System.Data;
using System.Configuration;
using System.Linq;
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
using Microsoft.SharePoint.Administration; // SharePoint Administration Methods
using System.Xml;

namespace ManageConfigMods
{
    public partial class AddConfigMod : LayoutsPageBase
    {
        protected string PageTitle;
        protected string PageTitleInArea;
        protected string PageDescription;
        /// <summary>
        /// Only site administrators can open this page.
        /// </summary>
        protected override bool RequireSiteAdministrator
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// Receives every validation or SharePoint error message; on success the page redirects
        /// instead of showing anything here.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblMessage = null;
        
        protected InputFormTextBox txtName;
        protected InputFormTextBox txtPath;
        protected InputFormTextBox txtValue;
        protected InputFormTextBox txtOwner;
        protected DropDownList lstTypes;
        protected InputFormTextBox txtSequence;
        protected Button btnOK;
        protected Button btnCancel;

        /// <summary>
        /// Only sets the title strings; the form values are read on postback in btnOK_OnClick.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            PageTitle = "Add Configuration Modification";
            PageTitleInArea = "Add Configuration Modification";
            PageDescription = "Use this page to add a modification to the web.config file.";
        }

        public void btnOK_OnClick(object sender, EventArgs e)
        {
            // Stays true only if the modification was added; any exception or a duplicate sets it
            // false so the page stays open with its message.
            bool _clear = true;
            try
            {
                // Each check throws so the outer catch shows its message; the first empty field
                // wins, in the order Name, Path, Value, Owner, Sequence.
                if (this.txtName.Text.Length == 0)
                {
                    throw new Exception("Name is required.");
                }
                if (this.txtPath.Text.Length == 0)
                {
                    throw new Exception("Path is required.");
                }
                if (this.txtValue.Text.Length == 0)
                {
                    throw new Exception("Value is required.");
                }
                if (this.txtOwner.Text.Length == 0)
                {
                    throw new Exception("Owner is required.");
                }
                if (this.txtSequence.Text.Length == 0)
                {
                    throw new Exception("Sequence is required.");
                }

                UInt32 _sequence = 0;
                try
                {
                    // Any parse failure, such as "-1", "abc" or a number above 4294967295, is
                    // replaced by one message.
                    _sequence = UInt32.Parse(this.txtSequence.Text);
                }
                catch
                {
                    throw new Exception("Sequence is invald.");
                }
                // Index 0 counts as no type chosen.
                if (this.lstTypes.SelectedIndex == 0)
                {
                    throw new Exception("Select a type.");
                }
                // For these two indexes Value is wrapped in a Validate root so fragments with
                // several top-level nodes still parse, then Name is run as an XPath from that
                // root; for example Value <add key="a" /> with Name add[@key='a'] passes, while
                // Name add[@key='b'] selects nothing and fails.
                if (this.lstTypes.SelectedIndex == 1 || this.lstTypes.SelectedIndex == 2)
                {
                    try
                    {
                        XmlDocument xDoc = new XmlDocument();
                        // A null resolver keeps LoadXml from fetching external DTDs or entities.
                        xDoc.XmlResolver = null;
                        xDoc.LoadXml("<Validate>" + this.txtValue.Text + "</Validate>");
                        XmlNode xNode = xDoc.DocumentElement.SelectSingleNode(this.txtName.Text);
                        if (xNode == null)
                        {
                            throw new Exception("Name must be a valid XPath expression that identifies node specified in Value field");
                        }
                    }
                    catch
                    {
                        // Malformed XML, an invalid XPath and a non-matching XPath all end here,
                        // including the exception thrown just above, so the user sees one message
                        // for all three.
                        throw new Exception("Name must be a valid XPath expression that identifies node specified in Value field");
                    }
                }

                SPWebConfigModification configMod = new SPWebConfigModification(this.txtName.Text, this.txtPath.Text);
                configMod.Value = this.txtValue.Text;
                configMod.Owner = this.txtOwner.Text;
                configMod.Sequence = _sequence;
                // Type is chosen from the selected item's text, not its index; any other text
                // leaves Type as the new object holds it.
                switch (this.lstTypes.Text.ToLower().Trim())
                {
                    case "attribute":
                        configMod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute;
                        break;
                    case "node":
                        configMod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
                        break;
                    case "section":
                        configMod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureSection;
                        break;
                }
                // A missing or malformed WebApp value makes the Guid constructor throw, and the
                // catch shows that as the message.
                Guid webAppID = new Guid(Request.QueryString["WebApp"]);
                SPWebApplication webApp = SPContext.Current.Site.WebApplication.WebService.WebApplications[webAppID];
                // Duplicates are judged by the collection's Contains, so an equal modification is
                // reported instead of being added twice.
                if (!webApp.WebConfigModifications.Contains(configMod))
                {
                    webApp.WebConfigModifications.Add(configMod);
                    // Update saves the changed collection before ApplyWebConfigModifications
                    // pushes the farm's modifications out to the web.config files.
                    webApp.Update();
                    webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                }
                else
                {
                    this.lblMessage.Text = "Modification already exists in collection.";
                    _clear = false;
                }

            }
            catch (Exception Ex)
            {
                this.lblMessage.Text = Ex.Message;
                _clear = false;
            }
            // The redirect sits outside the try so an exception it raises is not turned into a
            // page message.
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
