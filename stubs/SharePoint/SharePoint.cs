// Stand-in for the SharePoint 2007 object model: sites, webs, lists, users, alerts, features and event receivers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException(string message) : base(message)
        {
        }
    }

    public abstract class SPFeatureReceiver
    {
        public abstract void FeatureActivated(SPFeatureReceiverProperties properties);
        public abstract void FeatureDeactivating(SPFeatureReceiverProperties properties);
        public abstract void FeatureInstalled(SPFeatureReceiverProperties properties);
        public abstract void FeatureUninstalling(SPFeatureReceiverProperties properties);
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
        public SPFeatureDefinition Definition { get; set; }
    }

    public class SPFeature
    {
        public object Parent { get; set; }
    }

    public class SPFeatureDefinition
    {
        public SPFeaturePropertyCollection Properties { get; } = new SPFeaturePropertyCollection();
    }

    public class SPFeaturePropertyCollection : List<SPFeatureProperty>
    {
        public SPFeatureProperty this[string name]
        {
            get { return Find(p => p.Name == name); }
        }
    }

    public class SPFeatureProperty
    {
        public SPFeatureProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public class SPItemEventReceiver
    {
        public virtual void ItemAdded(SPItemEventProperties properties)
        {
        }

        public virtual void ItemUpdated(SPItemEventProperties properties)
        {
        }
    }

    public class SPItemEventProperties
    {
        private readonly SPWeb web;

        public SPItemEventProperties(SPWeb web, SPList list, SPListItem item)
        {
            this.web = web;
            ListId = list.ID;
            ListItem = item;
        }

        public Guid ListId { get; }
        public SPListItem ListItem { get; }
        public Hashtable AfterProperties { get; } = new Hashtable();

        public SPWeb OpenWeb()
        {
            // Gives back the web these properties were made with. The real OpenWeb opens a new
            // SPWeb that the caller must dispose.
            return web;
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static void RunWithElevatedPrivileges(CodeToRunElevated code)
        {
            // The delegate runs at once under the caller's own identity. The real method runs it
            // as the application pool account.
            code();
        }
    }

    public class SPContext
    {
        /// <summary>The request's site: the farm's first site collection.</summary>
        public static SPContext Current
        {
            // A new context over the farm's first site collection on every call, with or without a
            // request. The real SPContext.Current is null outside a request and follows the
            // request's URL.
            get { return new SPContext { Site = SPWebService.ContentService.WebApplications.SelectMany(a => a.Sites).First() }; }
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get { return Site.RootWeb; } }
    }

    public class SPSite : IDisposable
    {
        internal SPSite(SPWebApplication application, XElement site)
        {
            WebApplication = application;
            ID = (Guid)site.Attribute("Id");
            Url = (string)site.Attribute("Url");
            RootWeb = new SPWeb(this, site.Element("Web"));
        }

        internal SPSite(SPWebApplication application, string url, string title, SPContentDatabase database)
            : this(application, new XElement("Site", new XAttribute("Id", Guid.NewGuid()), new XAttribute("Url", url),
                new XElement("Web", new XAttribute("Id", Guid.NewGuid()), new XAttribute("Title", title))))
        {
            database.CurrentSiteCount++;
        }

        /// <summary>Opens the farm's site collection with this id.</summary>
        public SPSite(Guid id)
        {
            SPSite site = SPWebService.ContentService.WebApplications.SelectMany(a => a.Sites).FirstOrDefault(s => s.ID == id)
                ?? throw new SPException("Site collection " + id + " not found.");
            WebApplication = site.WebApplication;
            ID = site.ID;
            Url = site.Url;
            RootWeb = site.RootWeb;
        }

        public Guid ID { get; }
        public string Url { get; }
        public SPWebApplication WebApplication { get; }
        public SPWeb RootWeb { get; }

        public SPWeb OpenWeb(Guid id)
        {
            // Only the root web can be opened here, while the real method opens any web of the
            // site collection.
            return RootWeb.ID == id ? RootWeb : throw new SPException("Web " + id + " not found.");
        }

        /// <summary>
        /// Nothing is released here; the real Dispose frees the site collection's unmanaged
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(SPSite site, XElement web)
        {
            Site = site;
            ID = (Guid)web.Attribute("Id");
            Title = (string)web.Attribute("Title");
            ServerRelativeUrl = new Uri(site.Url).AbsolutePath;
            MasterUrl = CustomMasterUrl = ServerRelativeUrl.TrimEnd('/') + "/_catalogs/masterpage/default.master";
            foreach (XElement user in web.Elements("User"))
            {
                SiteUsers.Add(new SPUser(user));
            }
            foreach (XElement group in web.Elements("Group"))
            {
                SPGroup spGroup = new SPGroup();
                spGroup.Users.AddRange(group.Elements("Member").Select(m => SiteUsers.GetByID((int)m.Attribute("Id"))));
                Groups.Add(spGroup);
            }
            foreach (XElement list in web.Elements("List"))
            {
                Lists.Add(new SPList(list));
            }
        }

        public Guid ID { get; }
        public string Title { get; }
        public SPSite Site { get; }
        public string Url { get { return Site.Url; } }
        public string ServerRelativeUrl { get; }
        public string MasterUrl { get; set; }
        public string CustomMasterUrl { get; set; }
        public string AlternateCssUrl { get; set; } = "";
        public string Theme { get; private set; } = "";
        public SPListCollection Lists { get; } = new SPListCollection();
        public SPUserCollection SiteUsers { get; } = new SPUserCollection();
        public List<SPGroup> Groups { get; } = new List<SPGroup>();

        /// <summary>Whether the farm file gives the user all of the mask here, on its own (not through a group).</summary>
        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            return SiteUsers.Any(u => u.LoginName == login && (u.Permissions & permissionMask) == permissionMask);
        }

        public void ApplyTheme(string name)
        {
            Theme = name == "none" ? "" : name;
        }

        public void Update()
        {
            // In memory: changes stand as soon as they are made.
        }

        /// <summary>
        /// Empty here; the real Dispose frees the web's unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPList
    {
        internal SPList(XElement list)
        {
            ID = (Guid)list.Attribute("Id");
            Title = (string)list.Attribute("Title");
            BaseTemplate = (int)list.Attribute("BaseTemplate");
            Items = new SPListItemCollection(this);
            foreach (XElement view in list.Elements("View"))
            {
                Views.Add(new SPView { Title = (string)view.Attribute("Title"), Fields = ((string)view.Attribute("Fields")).Split(',') });
            }
            foreach (XElement item in list.Elements("Item"))
            {
                SPListItem listItem = Items.Add();
                foreach (XAttribute field in item.Attributes())
                {
                    listItem[field.Name.LocalName] = field.Value;
                }
                listItem.Update();
            }
        }

        public Guid ID { get; }
        public string Title { get; }
        public int BaseTemplate { get; }
        public SPViewCollection Views { get; } = new SPViewCollection();
        public SPListItemCollection Items { get; }

        /// <summary>Renders the query's view: its fields of the list's items, as an HTML table.</summary>
        public string RenderAsHtml(SPQuery query)
        {
            StringBuilder html = new StringBuilder("<table><tr>");
            foreach (string field in query.View.Fields)
            {
                html.Append("<th>" + HttpUtility.HtmlEncode(field) + "</th>");
            }
            html.Append("</tr>");
            foreach (SPListItem item in Items)
            {
                html.Append("<tr>");
                foreach (string field in query.View.Fields)
                {
                    html.Append("<td>" + HttpUtility.HtmlEncode(Convert.ToString(item[field])) + "</td>");
                }
                html.Append("</tr>");
            }
            return html.Append("</table>").ToString();
        }
    }

    public class SPListCollection : List<SPList>
    {
        public SPList this[Guid id]
        {
            get { return Find(l => l.ID == id) ?? throw new SPException("List " + id + " does not exist."); }
        }

        public SPList this[string title]
        {
            get { return Find(l => l.Title == title) ?? throw new SPException("List '" + title + "' does not exist."); }
        }
    }

    public class SPView
    {
        public string Title { get; internal set; }
        internal string[] Fields { get; set; }
    }

    public class SPViewCollection : List<SPView>
    {
        public SPView this[string title]
        {
            get { return Find(v => v.Title == title) ?? throw new ArgumentException("View '" + title + "' does not exist in the list."); }
        }
    }

    public class SPQuery
    {
        public SPQuery(SPView view)
        {
            View = view;
        }

        internal SPView View { get; }
    }

    public class SPListItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal SPListItem(SPList list)
        {
            this.list = list;
        }

        public int ID { get; private set; }
        public string DisplayName { get { return Convert.ToString(this["Title"]); } }

        public object this[string field]
        {
            get { return values.TryGetValue(field, out object value) ? value : null; }
            // Any field name is accepted and an unknown one reads as null. The real indexer throws
            // ArgumentException for a field the list lacks.
            set { values[field] = value; }
        }

        /// <summary>Saves the item: a new one joins its list with the next id.</summary>
        public void Update()
        {
            if (ID == 0)
            {
                ID = list.Items.Count == 0 ? 1 : list.Items.Max(i => i.ID) + 1;
                list.Items.Add(this);
            }
        }
    }

    public class SPListItemCollection : List<SPListItem>
    {
        private readonly SPList list;

        internal SPListItemCollection(SPList list)
        {
            this.list = list;
        }

        public SPListItem Add()
        {
            return new SPListItem(list);
        }
    }

    public class SPUser
    {
        internal SPUser(XElement user)
        {
            ID = (int)user.Attribute("Id");
            LoginName = (string)user.Attribute("LoginName");
            Name = (string)user.Attribute("Name");
            Email = (string)user.Attribute("Email");
            Permissions = (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), (string)user.Attribute("Permissions") ?? "EmptyMask");
            Alerts = new SPAlertCollection(this);
        }

        public int ID { get; }
        public string LoginName { get; }
        public string Name { get; }
        public string Email { get; }
        public SPAlertCollection Alerts { get; }
        internal SPBasePermissions Permissions { get; }
    }

    public class SPUserCollection : List<SPUser>
    {
        public SPUser GetByID(int id)
        {
            return Find(u => u.ID == id) ?? throw new SPException("User cannot be found.");
        }
    }

    public class SPGroup
    {
        public SPUserCollection Users { get; } = new SPUserCollection();
    }

    [Flags]
    public enum SPBasePermissions : ulong { EmptyMask = 0, ViewListItems = 1 }

    public enum SPAlertType { Item, List }

    public enum SPEventType { Add, Modify, Delete, All }

    public enum SPAlertFrequency { Immediate, Daily, Weekly }

    public class SPAlertTemplate
    {
        public string Name { get; set; }
    }

    public class SPAlert
    {
        internal SPAlert(SPUser user)
        {
            User = user;
        }

        public SPUser User { get; }
        public SPAlertType AlertType { get; set; }
        public SPEventType EventType { get; set; }
        public SPAlertFrequency AlertFrequency { get; set; }
        public SPList List { get; set; }
        public SPListItem Item { get; set; }
        public SPAlertTemplate AlertTemplate { get; set; }

        /// <summary>Saves the alert into its user's alerts.</summary>
        public void Update()
        {
            if (!User.Alerts.Contains(this))
            {
                User.Alerts.Add(this);
            }
        }

        /// <summary>
        /// sendCreationEmail is ignored and no mail is sent. The real overload sends the new-alert
        /// mail when it is true.
        /// </summary>
        public void Update(bool sendCreationEmail)
        {
            Update();
        }
    }

    public class SPAlertCollection : List<SPAlert>
    {
        private readonly SPUser user;

        internal SPAlertCollection(SPUser user)
        {
            this.user = user;
        }

        /// <summary>A new alert of the user's, saved by its Update.</summary>
        public SPAlert Add()
        {
            return new SPAlert(user);
        }
    }
}

namespace Microsoft.SharePoint.Security
{
    // The parts import this namespace (for SharePointPermission attributes) and call nothing in it.
    internal static class NamespaceImportedByTheParts
    {
    }
}

namespace Microsoft.SharePoint.Workflow
{
    // The parts import this namespace and call nothing in it.
    internal static class NamespaceImportedByTheParts
    {
    }
}
