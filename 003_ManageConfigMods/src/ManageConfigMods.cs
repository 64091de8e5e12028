/*
 * Lists the web.config modifications of the web application picked in lstWebApps and links each
 * one to its detail page. lstWebApps_OnContextChange copies every modification into a DataTable of
 * string columns, rebuilds the grid's columns and binds the table. It also points the Add toolbar
 * button at AddConfigMod.aspx for the same web application. The Name link carries all seven fields
 * in its query string, which DisplayConfigMod.aspx reads back to show and delete the entry.
 */
using System;
using System.Data;
using System.Configuration;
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
    public partial class ManageConfigMods : LayoutsPageBase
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
        
      
        protected System.Web.UI.WebControls.Label lblMessage = null;
        protected SPGridView grdMods;

        protected WebApplicationSelector lstWebApps;
        protected ToolBarButton btnAddConfigMod;

        
        /// <summary>
        /// Only sets the title strings; the grid is filled in the selector's context-change
        /// handler, not here.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                PageTitle = "Manage Configuration Modifications";
                PageTitleInArea = "Manage Configuration Modifications";
                PageDescription = "Use this page to manage web.config modifications";
            }
            catch (Exception Ex)
            {
                this.lblMessage.Text = Ex.Message;
            }
        }

        public void lstWebApps_OnContextChange(object sender, EventArgs e)
        {
            try
            {
                // AddConfigMod.aspx builds a Guid from this WebApp value to find the web
                // application it adds to.
                this.btnAddConfigMod.NavigateUrl = "AddConfigMod.aspx?WebApp=" + this.lstWebApps.CurrentId;

                // Every column is a read-only string because the table only feeds the grid and the
                // link's query string, so Type and Sequence are stored as text.
                DataTable table = new DataTable();

                DataColumn idCol = new DataColumn();
                idCol.DataType = System.Type.GetType("System.String");
                idCol.ColumnName = "WebApp";
                idCol.ReadOnly = true;
                table.Columns.Add(idCol);

                DataColumn nameCol = new DataColumn();
                nameCol.DataType = System.Type.GetType("System.String");
                nameCol.ColumnName = "Name";
                nameCol.ReadOnly = true;
                
                table.Columns.Add(nameCol);
                DataColumn typeCol = new DataColumn();
                typeCol.DataType = System.Type.GetType("System.String");
                typeCol.ColumnName = "Type";
                typeCol.ReadOnly = true;
                table.Columns.Add(typeCol);

                DataColumn pathCol = new DataColumn();
                pathCol.DataType = System.Type.GetType("System.String");
                pathCol.ColumnName = "Path";
                pathCol.ReadOnly = true;
                table.Columns.Add(pathCol);

                DataColumn valueCol = new DataColumn();
                valueCol.DataType = System.Type.GetType("System.String");
                valueCol.ColumnName = "Value";
                valueCol.ReadOnly = true;
                table.Columns.Add(valueCol);

                DataColumn ownerCol = new DataColumn();
                ownerCol.DataType = System.Type.GetType("System.String");
                ownerCol.ColumnName = "Owner";
                ownerCol.ReadOnly = true;
                table.Columns.Add(ownerCol);

                DataColumn seqCol = new DataColumn();
                seqCol.DataType = System.Type.GetType("System.String");
                seqCol.ColumnName = "Sequence";
                seqCol.ReadOnly = true;
                table.Columns.Add(seqCol);

                // Each cell is set in its own try so a failing property marks just that cell with
                // Error or Error!, instead of dropping the row or the whole table.
                foreach (SPWebConfigModification config in this.lstWebApps.CurrentItem.WebConfigModifications)
                {
                    DataRow dr = table.NewRow();
                    try { dr["WebApp"] = this.lstWebApps.CurrentId; }
                    catch { dr["WebApp"] = "Error"; }
                    try { dr["Name"] = config.Name; }
                    catch { dr["Name"] = "Error"; }
                    try { dr["Type"] = config.Type.ToString(); }
                    catch { dr["Type"] = "Error!"; }
                    try { dr["Path"] = config.Path; }
                    catch { dr["Path"] = "Error!"; }
                    // Value can hold XML characters such as < and &, so it is URL-encoded before
                    // going into the link; Request.QueryString on the detail page decodes it
                    // again.
                    try { dr["Value"] = HttpUtility.UrlEncode(config.Value); }
                    catch { dr["Value"] = "Error!"; }
                    try { dr["Owner"] = config.Owner; }
                    catch { dr["Owner"] = "Error!"; }
                    try { dr["Sequence"] = config.Sequence.ToString(); }
                    catch { dr["Sequence"] = "Error!"; }

                    table.Rows.Add(dr);

                }
                // Each context change rebuilds the columns; without clearing, every run would add
                // another set.
                grdMods.Columns.Clear();
                HyperLinkField nameField = new HyperLinkField();
                nameField.DataTextField = "Name";
                // Placeholders {0} to {6} take DataNavigateUrlFields in order, so both lists must
                // change together; Value and Sequence appear only in this link, not as grid
                // columns.
                nameField.DataNavigateUrlFormatString = "DisplayConfigMod.aspx?WebApp={0}&Name={1}&Type={2}&Path={3}&Value={4}&Owner={5}&Sequence={6}";
                nameField.DataNavigateUrlFields =  new string[]{"WebApp", "Name", "Type", "Path", "Value", "Owner", "Sequence"};
                nameField.HeaderText = "Name";
                grdMods.Columns.Add(nameField);

                
                BoundField typeField = new BoundField();
                typeField.DataField = "Type";
                typeField.HeaderText = "Type";
                grdMods.Columns.Add(typeField);

                BoundField pathField = new BoundField();
                pathField.DataField = "Path";
                pathField.HeaderText = "Path";
                grdMods.Columns.Add(pathField);

                BoundField ownerField = new BoundField();
                ownerField.DataField = "Owner";
                ownerField.HeaderText = "Owner";
                grdMods.Columns.Add(ownerField);

                grdMods.DataSource = table;
                grdMods.DataBind();
            }
            catch (Exception Ex)
            {
                // An exception anywhere in the handler skips the rest of it and only shows its
                // message here.
                this.lblMessage.Text = Ex.Message;
            }
            
        }

    }
}
