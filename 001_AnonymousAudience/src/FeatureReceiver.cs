/*
 * Sets up a SharePoint runtime filter in web.config for the web application that owns this
 * feature. On activation, two EnsureAttribute modifications are added to that web application,
 * saved and applied across the farm. On deactivation, modifications built the same way from the
 * same entries are removed, then saved and applied again. Install and uninstall do nothing.
 */
using System;
using System.Security.Permissions;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

namespace AnonymousAudience
{
    /// <summary>
    /// This class performs the feature activation and deactivation tasks.
    /// </summary>
    public class FeatureReceiver : SPFeatureReceiver
    {
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Sets up the web.config entry for the anonymous runtime filter.
        /// </summary>
        /// <param name="properties">The feature activation properties.</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The cast expects the feature to be scoped to a web application; a feature with any
            // other parent throws InvalidCastException here.
            SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;
            foreach (ModificationEntry entry in entries)
            {
                webApp.WebConfigModifications.Add(
                    CreateModification(entry.Name, entry.XPath, entry.Value)
                );
            }
            // Update saves the changed modification collection so that ApplyWebConfigModifications
            // can then write it into the web.config files across the farm.
            webApp.Update();
            SPFarm.Local.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
        }

        /// <summary>
        /// Removes the web.config entry for the anonymous runtime filter.
        /// </summary>
        /// <param name="properties">The feature deactivation properties.</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApp = (SPWebApplication)properties.Feature.Parent;
            foreach (ModificationEntry entry in entries)
            {
                webApp.WebConfigModifications.Remove(
                    CreateModification(entry.Name, entry.XPath, entry.Value)
                );
            }
            webApp.Update();
            SPFarm.Local.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
        }

        /// <summary>
        /// EnsureAttribute sets the attribute Name on the element at XPath to Value. For example,
        /// the first entry sets Assembly on configuration/SharePoint/RuntimeFilter.
        /// </summary>
        public SPWebConfigModification CreateModification(
            string Name,
            string XPath,
            string Value)
        {
            SPWebConfigModification mod = new SPWebConfigModification(Name, XPath);
            mod.Owner = "AnonymousAudience";
            mod.Sequence = 0;
            mod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute;
            mod.Value = Value;
            return mod;
        }

        /// <summary>
        /// Both entries target the same element, so activation sets its Assembly and Class
        /// attributes together, naming the assembly and the filter class that loads from it.
        /// </summary>
        private ModificationEntry[] entries = new ModificationEntry[]
        {
            new ModificationEntry(
                "Assembly",
                "configuration/SharePoint/RuntimeFilter",
                "AnonymousAudience, Version=1.0.0.0, Culture=neutral, PublicKeyToken=8fbb4c5530367aa9"),
            new ModificationEntry(
                "Class",
                "configuration/SharePoint/RuntimeFilter",
                "AnonymousAudience.AnonymousAudienceManager"),
        };

        /// <summary>
        /// Holds the name, XPath and value for one modification, so activation and deactivation
        /// build their modifications from the same data.
        /// </summary>
        private struct ModificationEntry 
        {
            public string Name;
            public string XPath;
            public string Value;

            public ModificationEntry(string Name, string XPath, string Value)
            {
                this.Name = Name;
                this.XPath = XPath;
                this.Value = Value;
            } 
        } 
    }
}
