// Console host: SharePoint's part in starting the parts, and no more. It reads the farm file, installs and activates
// (or deactivates and uninstalls) features from their Feature.xml, fires list item events on the receivers that the
// features' Elements.xml register, and makes the runtime filter from the web.config that the features apply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;

namespace SharePointHost
{
    /// <summary>
    /// Steps run in command-line order against one farm. The only state carried from one step to
    /// the next is the receivers list in Run, the local farm that SPFarm.Load sets, and
    /// HttpContext.Current once a show or tick step has set it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Feature.xml and Elements.xml elements are looked up in this namespace, so an element
        /// written without it is not found by Descendants or Element.
        /// </summary>
        private static readonly XNamespace Sp = "http://schemas.microsoft.com/sharepoint/";

        public static int Main(string[] args)
        {
            try
            {
                return Run(args, Console.Out);
            }
            catch (Exception e)
            {
                // GetBaseException gives the innermost exception. An error thrown inside a part's
                // constructor, reached through reflection, is therefore reported by its own
                // message rather than by the wrapper's.
                Console.Error.WriteLine("error: " + e.GetBaseException().Message);
                // Exit codes: 1 for an error, 2 for usage or an unknown step, 0 when every step
                // ran.
                return 1;
            }
        }

        /// <summary>Runs the steps on the farm file's farm, printing after each one what it changed.</summary>
        public static int Run(string[] args, TextWriter output)
        {
            // At least the farm file and one step are needed.
            if (args.Length < 2)
            {
                output.WriteLine("usage: SharePointHost.exe FARM.xml STEP...");
                output.WriteLine("  activate:FEATURE.xml[:WEBAPP]    deactivate:FEATURE.xml[:WEBAPP]");
                output.WriteLine("  add-item:LIST:TITLE:ASSIGNEDTO   update-item:LIST:ID:ASSIGNEDTO");
                output.WriteLine("  show:FILTER[:USER:AUDIENCE,...]  tick:[:USER:AUDIENCE,...]");
                return 2;
            }
            // Load also makes this the local farm, so the parts' static lookups
            // (SPContext.Current, SPWebService.ContentService) see the same farm.
            SPFarm farm = SPFarm.Load(args[0]);
            // Item event registrations from the activated features' Elements.xml. Activate and
            // deactivate steps change the list and item steps read it, so an add-item placed
            // before its feature's activate fires nothing.
            List<XElement> receivers = new List<XElement>();
            foreach (string step in args.Skip(1))
            {
                // No value may contain ':', since each colon starts a new part. For example,
                // add-item:Tasks:Fix it:alice gives part[1] Tasks, part[2] Fix it and part[3]
                // alice.
                string[] part = step.Split(':');
                output.WriteLine("== " + step);
                switch (part[0])
                {
                    case "activate":
                    case "deactivate":
                        Feature(farm, part, receivers, output);
                        break;
                    case "add-item":
                    case "update-item":
                        ItemEvent(farm, part, receivers, output);
                        break;
                    case "show":
                    case "tick":
                        RuntimeFilter(farm, part, output);
                        break;
                    default:
                        output.WriteLine("unknown step: " + step);
                        // The run stops here, but the steps before the unknown one have already
                        // run and printed.
                        return 2;
                }
            }
            return 0;
        }

        /// <summary>Creates a part's class by its assembly's simple name: the parts are not signed here.</summary>
        private static object Create(string assembly, string type)
        {
            return Assembly.Load(new AssemblyName(assembly).Name).CreateInstance(type);
        }

        private static void Feature(SPFarm farm, string[] part, List<XElement> receivers, TextWriter output)
        {
            bool activate = part[0] == "activate";
            // A full path lets each element manifest's Location be resolved against the
            // Feature.xml folder.
            string path = Path.GetFullPath(part[1]);
            XElement feature = XElement.Load(path);
            // Farm scope gets the farm, Web scope the root web of the first site collection, and
            // any other value, including none, the web application.
            string scope = (string)feature.Attribute("Scope");
            SPWebApplicationCollection applications = farm.Services.GetValue<SPWebService>().WebApplications;
            // A named web application that does not exist makes First throw; without a name, the
            // first one is used.
            SPWebApplication application = part.Length > 2 ? applications.First(a => a.Name == part[2]) : applications[0];
            object parent = scope == "Farm" ? farm : scope == "Web" ? SPContext.Current.Web : (object)application;
            SPFeatureReceiverProperties properties = new SPFeatureReceiverProperties();
            properties.Feature = new SPFeature { Parent = parent };
            properties.Definition = new SPFeatureDefinition();
            // Every Property element anywhere in Feature.xml becomes a property; a missing Key or
            // Value attribute gives null.
            properties.Definition.Properties.AddRange(feature.Descendants(Sp + "Property")
                .Select(p => new SPFeatureProperty((string)p.Attribute("Key"), (string)p.Attribute("Value"))));
            foreach (XElement manifest in feature.Descendants(Sp + "ElementManifest"))
            {
                string location = Path.Combine(Path.GetDirectoryName(path), (string)manifest.Attribute("Location"));
                foreach (XElement receiver in XElement.Load(location).Descendants(Sp + "Receiver"))
                {
                    // An identical registration is removed before it is added again, so activating
                    // the same feature twice registers its receiver once, and deactivating removes
                    // it. Registrations that differ in any way are kept.
                    receivers.RemoveAll(r => XNode.DeepEquals(r, receiver));
                    if (activate)
                    {
                        // The element keeps its parent from the loaded manifest, and ItemEvent
                        // reads the parent's ListTemplateId from it.
                        receivers.Add(receiver);
                    }
                }
            }
            string assembly = (string)feature.Attribute("ReceiverAssembly");
            SPFeatureReceiver featureReceiver = assembly == null ? null : (SPFeatureReceiver)Create(assembly, (string)feature.Attribute("ReceiverClass"));
            // The receiver is called after the registrations are updated, with install before
            // activate and deactivating before uninstalling. A feature without ReceiverAssembly
            // gets no calls.
            if (featureReceiver != null && activate)
            {
                featureReceiver.FeatureInstalled(properties);
                featureReceiver.FeatureActivated(properties);
            }
            else if (featureReceiver != null)
            {
                featureReceiver.FeatureDeactivating(properties);
                featureReceiver.FeatureUninstalling(properties);
            }

            SPWeb web = parent as SPWeb;
            // A reference comparison, true only when the scope chose the web application.
            if (parent == application)
            {
                // This count is the modifications in memory. The web.config printed below shows
                // only those saved by Update and applied since, so the two can differ.
                output.WriteLine("web application " + application.Name + ": " + application.WebConfigModifications.Count + " web.config modification(s)");
                foreach (SPWebConfigModification m in application.WebConfigModifications)
                {
                    output.WriteLine("  " + m.Type + " " + m.Path + " " + m.Name + "=" + m.Value + " (owner " + m.Owner + ")");
                }
                // The farm file's configuration must hold configuration/SharePoint/RuntimeFilter,
                // or OuterXml is called on null and throws.
                output.WriteLine("  applied: " + application.WebConfig.SelectSingleNode("configuration/SharePoint/RuntimeFilter").OuterXml);
            }
            else if (web != null)
            {
                output.WriteLine("web " + web.Title + ": MasterUrl " + web.MasterUrl + ", CustomMasterUrl " + web.CustomMasterUrl
                    + ", theme '" + web.Theme + "', AlternateCssUrl '" + web.AlternateCssUrl + "', " + receivers.Count + " item event receiver(s)");
            }
            else
            {
                // Farm scope: shows what a farm feature changes, namely the administration
                // instance's status and whether application content was applied.
                output.WriteLine("local administration " + SPWebServiceInstance.LocalAdministration.Status
                    + ": application content applied " + SPWebService.AdministrationService.ApplicationContentApplied);
            }
        }

        private static void ItemEvent(SPFarm farm, string[] part, List<XElement> receivers, TextWriter output)
        {
            SPWeb web = SPContext.Current.Web;
            SPList list = web.Lists[part[1]];
            bool added = part[0] == "add-item";
            // A new item gets its ID only at Update, as the list's highest ID plus one. For an
            // update, a non-numeric or unknown ID throws.
            SPListItem item = added ? list.Items.Add() : list.Items.First(i => i.ID == int.Parse(part[2]));
            if (added)
            {
                item["Title"] = part[2];
            }
            item["AssignedTo"] = part[3];
            // The item is saved before any receiver runs, so receivers see its ID and fields.
            item.Update();
            // Mail files present before the event, so that only those written by the receivers are
            // listed below.
            string[] mails = Mails(farm);
            string type = added ? "ItemAdded" : "ItemUpdated";
            // A registration fires when its Receivers element's ListTemplateId equals the list's
            // BaseTemplate and its Type matches the event. For example, ListTemplateId 107 with
            // Type ItemAdded fires on add-item to a list of BaseTemplate 107. A missing
            // ListTemplateId makes the int cast throw.
            foreach (XElement registration in receivers.Where(r => (int)r.Parent.Attribute("ListTemplateId") == list.BaseTemplate && (string)r.Element(Sp + "Type") == type))
            {
                // New properties for each receiver, so AfterProperties changed by one receiver is
                // not seen by the next.
                SPItemEventProperties properties = new SPItemEventProperties(web, list, item);
                if (part[3].Length > 0)
                {
                    properties.AfterProperties["AssignedTo"] = part[3]; // a field left empty is not in the event
                }
                // A new receiver object for each registration and each event.
                SPItemEventReceiver receiver = (SPItemEventReceiver)Create((string)registration.Element(Sp + "Assembly"), (string)registration.Element(Sp + "Class"));
                if (added)
                {
                    receiver.ItemAdded(properties);
                }
                else
                {
                    receiver.ItemUpdated(properties);
                }
            }
            output.WriteLine(list.Title + " item " + item.ID + " AssignedTo " + part[3]);
            // Alerts are printed after the receivers ran, to show those they created.
            foreach (SPUser user in web.SiteUsers)
            {
                output.WriteLine("  " + user.Name + ": " + user.Alerts.Count + " alert(s)" + string.Concat(user.Alerts.Select(
                    a => "; " + a.AlertType + " alert on " + a.List.Title + " (" + a.EventType + ", " + a.AlertFrequency + ")")));
            }
            // Only file names new since the snapshot; a file rewritten under an existing name is
            // not listed.
            foreach (string mail in Mails(farm).Except(mails))
            {
                output.WriteLine("  mail " + Path.GetFileName(mail) + ": " + string.Join(" | ",
                    File.ReadLines(mail).Where(l => l.StartsWith("To:") || l.StartsWith("Subject:"))));
            }
        }

        private static string[] Mails(SPFarm farm)
        {
            // A missing pickup directory means no mail rather than an exception.
            return Directory.Exists(farm.MailPickupDirectory) ? Directory.GetFiles(farm.MailPickupDirectory, "*.eml") : new string[0];
        }

        /// <summary>Makes the web application's runtime filter, as SharePoint does, for a request as the given user.</summary>
        private static void RuntimeFilter(SPFarm farm, string[] part, TextWriter output)
        {
            // Always the first web application, whatever web application a feature step named.
            SPWebApplication application = farm.Services.GetValue<SPWebService>().WebApplications[0];
            // With no user, the name is empty, and a GenericIdentity with an empty name is not
            // authenticated.
            string user = part.Length > 2 ? part[2] : "";
            string[] audiences = part.Length > 3 ? part[3].Split(',') : new string[0];
            // Read the trace settings first: once a request is current, Mono reads them from a web.config that is not here.
            System.Diagnostics.Trace.Listeners.ToString();
            // The context stays set after this step, so later steps run inside this request.
            HttpContext.Current = new HttpContext(new HttpRequest("", application.Url, ""), new HttpResponse(TextWriter.Null));
            // The audiences become the principal's roles, so IsInRole answers for them.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(user), audiences);
            string who = user.Length == 0 ? "anonymous" : user + " in [" + string.Join(",", audiences) + "]";
            XmlElement config = (XmlElement)application.WebConfig.SelectSingleNode("configuration/SharePoint/RuntimeFilter");
            // GetAttribute gives an empty string for a missing attribute, and here that means no
            // filter is configured.
            if (config.GetAttribute("Assembly").Length == 0)
            {
                output.WriteLine(who + ": no runtime filter in web.config, web part shown");
                return;
            }
            IRuntimeFilter2 filter = (IRuntimeFilter2)Create(config.GetAttribute("Assembly"), config.GetAttribute("Class"));
            IToolPaneControl pane = filter.GetToolPaneControl();
            // The pane must be a Control, and one of its direct child controls must be a CheckBox,
            // or the cast or First throws.
            CheckBox box = ((Control)pane).Controls.OfType<CheckBox>().First();
            // tick only checks the box and leaves the pane text as the filter made it; show only
            // sets the text.
            if (part[0] == "tick")
            {
                box.Checked = true;
            }
            else
            {
                pane.Text = part[1];
            }
            string text = filter.ValidateIsIncludedFilter(pane.Text);
            // An inactive filter shows the web part without calling CheckRuntimeRender.
            bool shown = !filter.IsFilterActive() || filter.CheckRuntimeRender(text);
            output.WriteLine(who + ": tool pane text '" + text + "', " + box.Text + " " + box.Checked + ", web part " + (shown ? "shown" : "hidden"));
        }
    }
}
