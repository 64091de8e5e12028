/*
 * Extends the site-creation page so the new site collection is placed in a content database that
 * the user picks from a drop-down. The drop-down value holds the database id in URL-encoded form.
 * Both the selection-changed handler and the create handler extract that GUID and look the
 * database up in the web application chosen by the page's Selector. Changing the selection shows
 * that database's current, maximum and warning site counts. On create, every other content
 * database of that web application is set offline and the chosen one online before the base create
 * handler runs, and all are set back online if that handler throws.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.ApplicationPages;

namespace Quavavel.SharePoint.ApplicationPages
{
    public class QuavavelCreateSitePage : CreateSitePage
    {
        protected DropDownList DdlContentDatabases;
        protected AdministrationDataSourceControl ContentDatabasesDS;
        protected Label lblCurrentNumberOfSites;
        protected Label lblMaxSiteCount;
        protected Label lblSiteLevelWarning;

        protected void BtnCreateSiteInDB_Click(object sender, EventArgs e)
        {
            //gets the id of the content database passed from the page.
            int startIndex = DdlContentDatabases.SelectedValue.IndexOf("%7B") + 3;
            // The id sits between encoded braces. For a value ending "%7Bab%2Dcd%7D", startIndex
            // lands just after "%7B" and endIndex on "%7D", so Substring yields "ab%2Dcd", and the
            // Replace turns each encoded hyphen into "-" before the Guid is built.
            int endIndex = DdlContentDatabases.SelectedValue.IndexOf("%7D");

            Guid dbId = new Guid(DdlContentDatabases.SelectedValue.Substring(startIndex, endIndex - startIndex).Replace("%2D", "-"));
            SPWebApplication webApp = Selector.CurrentItem;
            SPContentDatabase db = webApp.ContentDatabases[dbId];
            try
            {
                LockDatabases(db.Id);
                // The base create handler runs while only the chosen database is online.
                BtnCreateSite_Click(sender,e);
            }
            catch
            {
                UnLockDatabases();
                throw;
            }

        }

        protected string DefaultSelectionId()
        {
            SPWebService contentService = SPWebService.ContentService;
            if (contentService != null)
            {
                foreach (SPWebApplication application in contentService.WebApplications)
                {
                    // Returns the id of the first web application only, and null when the content
                    // service is missing or has no web applications.
                    return application.Id.ToString();
                }
            }
            return null;

        }

        protected void DdlContentDatabases_SelectedIndexChanged(object sender, EventArgs e)
        {
            int startIndex = DdlContentDatabases.SelectedValue.IndexOf("%7B") + 3;
            int endIndex = DdlContentDatabases.SelectedValue.IndexOf("%7D");

            Guid dbId = new Guid(DdlContentDatabases.SelectedValue.Substring(startIndex, endIndex - startIndex).Replace("%2D", "-"));
            SPWebApplication webApp = Selector.CurrentItem;
            SPContentDatabase db = webApp.ContentDatabases[dbId];
            lblCurrentNumberOfSites.Text = db.CurrentSiteCount.ToString();
            lblMaxSiteCount.Text = db.MaximumSiteCount.ToString();
            lblSiteLevelWarning.Text = db.WarningSiteCount.ToString();
        }

        private void LockDatabases(Guid contentDatabaseId)
        {
            SPWebApplication webApp = Selector.CurrentItem;
            foreach (SPContentDatabase db in webApp.ContentDatabases)
            {
                if (db.Id != contentDatabaseId)
                {
                    db.Status = SPObjectStatus.Offline;
                }
                else
                {
                    db.Status = SPObjectStatus.Online;
                }
                db.Update();
            }
        }

        private void UnLockDatabases()
        {
            SPWebApplication webApp = Selector.CurrentItem;
            foreach (SPContentDatabase db in webApp.ContentDatabases)
            {
                db.Status = SPObjectStatus.Online;
                db.Update();
            }
        }

        protected void DdlContentDabases_DataBinding(object sender, EventArgs e)
        {

        }
    }
}
