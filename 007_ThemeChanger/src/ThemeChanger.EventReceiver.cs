/*
 * Applies a theme and an alternate stylesheet to the site a feature is activated on, taking them
 * from the feature definition's "Theme" and "AlternateCss" properties, and resets both when the
 * feature is deactivated.
 */
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

namespace ThemeChanger
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation and uninstallation.
    /// </summary>

    public class Worker : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The cast is outside the try blocks, so a parent that is not an SPWeb throws.
            SPWeb web = (SPWeb)properties.Feature.Parent;
            try
            {
                web.ApplyTheme(properties.Definition.Properties["Theme"].Value);
                web.Update();
            }
            catch { }
            // A separate try block means that a missing Theme property or a failed ApplyTheme
            // still lets the stylesheet be set.
            try
            {
                web.AlternateCssUrl = properties.Definition.Properties["AlternateCss"].Value;
                web.Update();
            }
            catch { }
        }
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWeb web = (SPWeb)properties.Feature.Parent;
            try
            {
                // "none" removes any applied theme.
                web.ApplyTheme("none");
                web.Update();
            }
            catch { }
            try
            {
                web.AlternateCssUrl = "";
                web.Update();
            }
            catch { }
        }
        /// <summary>
        /// Installing and uninstalling need no action.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }
}
