using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Permissions;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Security;

namespace TaskAlert
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class Assigner : SPItemEventReceiver
    {
        /// <summary>
        /// An item was added.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            // OpenWeb returns a new SPWeb that this handler owns, hence the using block.
            using (SPWeb Site = properties.OpenWeb())
            {
                SPList List = Site.Lists[properties.ListId];
                SPListItem Item = properties.ListItem;
                // Convert.ToString turns a missing value into an empty string rather than null, so
                // the split below always gets a string.
                string UserValue = Convert.ToString(properties.AfterProperties["AssignedTo"]);
                AssignAlert(Site, List, Item, UserValue);
            }
        }

        /// <summary>
        /// An item was updated.
        /// </summary>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            using (SPWeb Site = properties.OpenWeb())
            {
                SPList List = Site.Lists[properties.ListId];       
                SPListItem Item = properties.ListItem;
                // This runs on every update, even when AssignedTo did not change. The duplicate
                // check keeps alerts from repeating.
                string UserValue = Convert.ToString(properties.AfterProperties["AssignedTo"]);
                AssignAlert(Site, List, Item, UserValue);
            }
        }

        /// <summary>
        /// Creates alert object
        /// </summary>
        private void AssignAlert(SPWeb Site, SPList List, SPListItem Item, string UserValue)
        {
            // The delegate runs under the application pool identity. The Site, List and Item
            // passed in still carry the caller's context, so the objects that get updated are
            // opened again inside the delegate.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // **************************** start config
                // debug mode enables logging of alert events to the event log
                string debugMode = "false";

                // what is this alert for: "List" or "Item"
                string alertTarget = "List";

                // define which item events to listen for: "All", "Add", "Modify", or "Delete"
                string eventType = "All";

                // define the schedule for the alert: "Immediate", "Daily", or "Weekly"
                string alertFrequency = "Immediate";

                // add alert to existing alerts for current user? This would typically be "true"
                string addAlert = "true";

                // **************************** end config

                // re-establish the site and web context objects before making any updates
                SPSite currentSiteCollection = new SPSite(Site.Site.ID);
                // Both objects are opened here, so they are disposed in the finally block below.
                // The Site passed in is disposed by the caller's using block.
                SPWeb currentSite = currentSiteCollection.OpenWeb(Site.ID);

                try
                {
                    // Splitting on both characters leaves an empty entry between them. For
                    // example, "5;#Bob;#7;#Ann" becomes "5","","Bob","","7","","Ann", so the IDs
                    // sit at indexes 0 and 4.
                    char[] delim = { ';', '#' };
                    // From the selected User ID, use Split on ";" and "#" so that each user ID
                    //  sits at every fourth position, starting with 0.
                    string[] splitUser = UserValue.Split(delim);
                    // increment through all the elements in the split as if they are an array, each one will be a new user's ID
                    for (int i = 0; i <= splitUser.GetUpperBound(0); i = i + 4)
                    {
                        // Each user gets a separate try, so a bad ID or a failed send for one user
                        // does not stop the users after it.
                        try
                        {
                            // An empty AssignedTo value splits to a single "" entry. int.Parse
                            // throws on it, so nothing is created and the error is logged only in
                            // debug mode.
                            SPUser newSpUser = currentSite.SiteUsers.GetByID(int.Parse(splitUser[i]));

                            // boolean value comparing the user collection of alerts to the current user,
                            // which should be false unless the alert for this user already exists. 
                            bool alertsAlreadyCreated = false;

                            // check for existing alerts to avoid duplicates
                            foreach (SPAlert existingAlert in newSpUser.Alerts)
                            {
                                // In the users Alerts collection, check all of his or her alerts to see
                                //  if the list's property equals that of the current one we wish to create.
                                //  or the item equals that currently being looked at, and the event type  
                                //  equals all and the login name equals the login name of the existing
                                //  alert.

                                // is it a list alert?
                                if (alertTarget == "List" && existingAlert.List.ID == List.ID
                                    && existingAlert.User.LoginName == newSpUser.LoginName 
                                    && existingAlert.EventType == SPEventType.All)
                                {
                                    // An existing alert counts as a match only when its event type
                                    // is All, whatever eventType is set to above.
                                    alertsAlreadyCreated = true;

                                    // The config values are strings compared by exact text.
                                    // Anything other than "true" turns logging off.
                                    if (debugMode == "true")
                                    {
                                        StringBuilder logText = new StringBuilder("Alert already exists for " + newSpUser.Name + ". \n");
                                        logText.Append("Site: " + currentSite.Title + "\n");
                                        logText.Append("List: " + existingAlert.List.Title + "\n");
                                        logMessage(logText.ToString(), EventLogEntryType.Information);
                                    }                            
                                }

                                // is it an item alert?
                                if (alertTarget == "Item" && existingAlert.Item.ID == Item.ID
                                    && existingAlert.User.LoginName == newSpUser.LoginName
                                    && existingAlert.EventType == SPEventType.All)
                                {
                                    alertsAlreadyCreated = true;

                                    if (debugMode == "true")
                                    {
                                        StringBuilder logText = new StringBuilder("Alert already exists for " + newSpUser.Name + ". \n");
                                        logText.Append("Site: " + currentSite.Title + "\n");
                                        logText.Append("List: " + existingAlert.Item.DisplayName + "\n");
                                        logMessage(logText.ToString(), EventLogEntryType.Information);
                                    }
                                }
                            }

                            // if the alert does not exist for this user then create it
                            if (!alertsAlreadyCreated)
                            {
                                // need to check if the current user has permissions to access the site
                                bool userHasAccess = currentSite.DoesUserHavePermissions(newSpUser.LoginName, SPBasePermissions.ViewListItems);

                                // Membership in any group of this web counts as access, even when
                                // the permission check above returned false.
                                foreach (SPGroup grp in currentSite.Groups)
                                {
                                    foreach (SPUser usr in grp.Users)
                                    {
                                        if (usr.LoginName == newSpUser.LoginName)
                                            userHasAccess = true;
                                    }
                                }

                                // Only users judged to have access get an alert. Everyone else
                                // gets the email below instead.
                                if (userHasAccess)
                                {
                                    // create the new alert in the actual site
                                    SPAlert newAlert = newSpUser.Alerts.Add();
                                    
                                    // define the alert template type
                                    SPAlertTemplate newAlertTemplate = new SPAlertTemplate();
                                    newAlertTemplate.Name = "SPAlertTemplateType.Tasks";
                                    newAlert.AlertTemplate = newAlertTemplate;

                                    // list or item alert?
                                    if (alertTarget == "List")
                                    {
                                        // These checks need an exact, case-sensitive match. Any
                                        // other alertTarget value leaves AlertType, List and Item
                                        // unset.
                                        newAlert.AlertType = SPAlertType.List;
                                        newAlert.List = List;
                                    }

                                    if (alertTarget == "Item")
                                    {
                                        newAlert.AlertType = SPAlertType.Item;
                                        newAlert.Item = Item;
                                    }

                                    // Define the various alert event types
                                    if (eventType == "All")
                                        newAlert.EventType = SPEventType.All;
                                    // An eventType that matches none of these strings leaves
                                    // EventType at whatever Add() set.
                                    if (eventType == "Add")
                                        newAlert.EventType = SPEventType.Add;
                                    if (eventType == "Modify")
                                        newAlert.EventType = SPEventType.Modify;
                                    if (eventType == "Delete")
                                        newAlert.EventType = SPEventType.Delete;

                                    // Define the various alert event frequency times
                                    if (alertFrequency == "Immediate")
                                        newAlert.AlertFrequency = SPAlertFrequency.Immediate;
                                    // An unmatched alertFrequency likewise leaves the frequency as
                                    // Add() set it.
                                    if (alertFrequency == "Daily")
                                        newAlert.AlertFrequency = SPAlertFrequency.Daily;
                                    if (alertFrequency == "Weekly")
                                        newAlert.AlertFrequency = SPAlertFrequency.Weekly;

                                    // Apply the properties to the new alert
                                    if (addAlert == "true")
                                        newAlert.Update(true);
                                    else
                                        newAlert.Update();

                                    if (debugMode == "true")
                                    {
                                        StringBuilder logText = new StringBuilder("New alert assigned to " + newSpUser.Name + ". \n");
                                        logText.Append("Site: " + currentSite.Title + "\n");
                                        if (alertTarget == "List")
                                        {
                                            logText.Append("List: " + List.Title + "\n");
                                        }
                                        if (alertTarget == "Item")
                                        {
                                            logText.Append("Item: " + Item.DisplayName + "\n");
                                        }
                                        logText.Append("Event Type: " + eventType + "\n");
                                        logText.Append("Frequency: " + alertFrequency);
                                        logMessage(logText.ToString(), EventLogEntryType.Information);
                                    }
                                }
                                else
                                {
                                    // if the standard alert process fails due to the recipient
                                    // not having current access to the site, shoot them a short
                                    // email to explain the change
                                    StringBuilder emailBody = new StringBuilder("You have been assigned a new task. Follow the link to view the task. If you cannot access the item, please request access to the associated site. \n \n");
                                    emailBody.Append("Site: " + currentSite.Url + "\n");
                                    if (alertTarget == "List")
                                    {
                                        emailBody.Append("List: " + List.Title);
                                    }
                                    if (alertTarget == "Item")
                                    {
                                        emailBody.Append("Item: " + Item.DisplayName);
                                    }

                                    // No alert is stored for these users, so nothing is matched on
                                    // later events. The same email goes out again on every add or
                                    // update of the item.
                                    SPUtility.SendEmail(currentSite, true, true, newSpUser.Email, "Task Assignment", emailBody.ToString());

                                    if (debugMode == "true")
                                    {
                                        StringBuilder logText = new StringBuilder("New task assigned, but the user does not currently have site access. \n");
                                        logText.Append(newSpUser.Name + ". \n");
                                        logText.Append("Site: " + currentSite.Title + "\n");
                                        if (alertTarget == "List")
                                        {
                                            logText.Append("List: " + List.Title + "\n");
                                        }
                                        if (alertTarget == "Item")
                                        {
                                            logText.Append("Item: " + Item.DisplayName + "\n");
                                        }
                                        logMessage(logText.ToString(), EventLogEntryType.Information);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // This log text uses the Site passed in, not currentSite. Errors are
                            // recorded only when debugMode is "true" and are otherwise dropped.
                            StringBuilder logText = new StringBuilder(ex.Message + "\n");
                            logText.Append("Assigned To: " + UserValue + "\n");
                            logText.Append("Site: " + Site.Title + "\n");
                            if (debugMode == "true")
                                logMessage(logText.ToString(), EventLogEntryType.Error);
                        }
                    }     
                }
                catch (Exception ex)
                {
                    // Anything the per-user catch does not handle ends here. It is swallowed, so
                    // the event receiver never reports a failure to the caller.
                    if (debugMode == "true")
                        logMessage(ex.Message, EventLogEntryType.Error);
                }
                finally
                {
                    // The web is released before the site collection it was opened from.
                    currentSite.Dispose();
                    currentSiteCollection.Dispose();
                }
            });
        }
        /// <summary>
		/// Logs a message to the server's event log.
		/// </summary>
		/// <param name="message">The message to log.</param>
		/// <param name="type">The message type.</param>
		private void logMessage(string message, EventLogEntryType type)
		{
			//Create the event log if necessary.
			if (!EventLog.SourceExists("SharePoint Features"))
				EventLog.CreateEventSource("SharePoint Features", "Application");

			//Write the message to the event log.
			EventLog.WriteEntry("SharePoint Features", message, type);
		}
    }
}
