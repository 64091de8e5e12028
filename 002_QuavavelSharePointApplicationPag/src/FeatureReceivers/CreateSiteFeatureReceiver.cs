/*
 * When the feature is activated, pushes application content to the local server, but only where
 * the local Central Administration web service instance is returned and is Online. The
 * deactivating, installed and uninstalling handlers do nothing.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;


namespace Quavavel.SharePoint.ApplicationPages.FeatureReceivers
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation and uninstallation.
    /// </summary>
    public class CreateSiteFeatureReceiver : SPFeatureReceiver
    {

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPServiceInstance spServiceInstance = SPWebServiceInstance.LocalAdministration;
            // Both conditions matter, because the property can be null and applying content is
            // skipped while the instance is not Online.
            if (spServiceInstance != null && spServiceInstance.Status == SPObjectStatus.Online)
            {
                SPWebService.AdministrationService.ApplyApplicationContentToLocalServer();
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }
}
