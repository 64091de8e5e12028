/*
 * Points a SharePoint web's master pages at placeholder.master when the feature is activated, and
 * back to default.master when it is being deactivated. Both handlers build the page URL from the
 * web's server-relative URL. They write any exception to the Application event log through
 * logMessage instead of rethrowing it. Install and uninstall only log a message.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using System.Diagnostics;
using System.Security.Policy;

namespace PlaceHolderMaster
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation and uninstallation.
    /// </summary>

    class Receiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                // The cast assumes the feature is scoped to a web; any other parent type throws
                // InvalidCastException, which the general catch logs.
                SPWeb site = (SPWeb)properties.Feature.Parent;
                // TrimEnd avoids a double slash: for the root web "/" becomes "", giving
                // "/_catalogs/...", while "/sub" gives "/sub/_catalogs/...".
                site.MasterUrl = site.ServerRelativeUrl.TrimEnd('/') + "/_catalogs/masterpage/placeholder.master";
                site.CustomMasterUrl = site.ServerRelativeUrl.TrimEnd('/') + "/_catalogs/masterpage/placeholder.master";
                // Update persists both master URL settings to the web.
                site.Update();
            }
            catch (SPException e)
            {
                logMessage(e.Message, EventLogEntryType.Error);
            }
            catch (Exception e)
            {
                logMessage(e.Message, EventLogEntryType.Error);
            }
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPWeb site = (SPWeb)properties.Feature.Parent;
                site.MasterUrl = site.ServerRelativeUrl.TrimEnd('/') + "/_catalogs/masterpage/default.master";
                site.CustomMasterUrl = site.ServerRelativeUrl.TrimEnd('/') + "/_catalogs/masterpage/default.master";
                site.Update();
            }
            catch (SPException e)
            {
                logMessage(e.Message, EventLogEntryType.Error);
            }
            catch (Exception e)
            {
                logMessage(e.Message, EventLogEntryType.Error);
            }
        }


        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            logMessage("PlaceHolder Master Feature installed", EventLogEntryType.SuccessAudit);
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            logMessage("Placeholder Master Feature uninstalling", EventLogEntryType.Information);
        }

        /// <summary>
        /// Creates the "SharePoint Features" source in the Application log if it is missing, then
        /// writes the entry under that source.
        /// </summary>
        private void logMessage(string message, EventLogEntryType type)
        {
            //event-log write if not exists
            if (!EventLog.SourceExists("SharePoint Features"))
                EventLog.CreateEventSource("SharePoint Features", "Application");

            EventLog.WriteEntry("SharePoint Features", message, type);
        }
    }
}
