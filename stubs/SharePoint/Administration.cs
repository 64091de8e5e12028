// Stand-in for the SharePoint 2007 object model (WSS 3.0 / MOSS 2007), which cannot run here. Its farm is in
// memory, read from one farm file; it holds only the members that the parts, the examples and the tests call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPObjectStatus { Online, Offline }

    public class SPFarm
    {
        private static SPFarm local;

        /// <summary>The farm of this process: the last one loaded, else the one that the FarmFile setting names.</summary>
        public static SPFarm Local
        {
            get { return local ?? Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["FarmFile"])); }
        }

        public SPServiceCollection Services { get; } = new SPServiceCollection();
        public string MailFrom { get; private set; }
        public string MailPickupDirectory { get; private set; }
        internal SPWebService AdministrationService { get; private set; }
        internal SPWebServiceInstance AdministrationInstance { get; private set; }

        /// <summary>Reads the farm file (web applications, content databases, sites) and makes it the local farm.</summary>
        public static SPFarm Load(string path)
        {
            path = Path.GetFullPath(path);
            XElement root = XElement.Load(path);
            SPFarm farm = new SPFarm();
            farm.MailFrom = (string)root.Attribute("MailFrom");
            farm.MailPickupDirectory = Path.Combine(Path.GetDirectoryName(path), (string)root.Attribute("MailPickupDirectory"));
            farm.AdministrationService = new SPWebService(farm);
            farm.AdministrationInstance = new SPWebServiceInstance();
            farm.AdministrationInstance.Status = (SPObjectStatus)Enum.Parse(typeof(SPObjectStatus), (string)root.Attribute("AdministrationStatus"));
            SPWebService content = new SPWebService(farm);
            farm.Services.Add(content);
            foreach (XElement application in root.Elements("WebApplication"))
            {
                content.WebApplications.Add(new SPWebApplication(content, application));
            }
            return local = farm;
        }
    }

    public class SPService
    {
    }

    public class SPServiceCollection : List<SPService>
    {
        public T GetValue<T>() where T : SPService
        {
            return this.OfType<T>().First();
        }
    }

    public class SPWebService : SPService
    {
        internal SPWebService(SPFarm farm)
        {
            Farm = farm;
        }

        public static SPWebService ContentService
        {
            get { return SPFarm.Local.Services.GetValue<SPWebService>(); }
        }

        public static SPWebService AdministrationService
        {
            get { return SPFarm.Local.AdministrationService; }
        }

        public SPFarm Farm { get; }
        public SPWebApplicationCollection WebApplications { get; } = new SPWebApplicationCollection();

        /// <summary>Whether the application pages were laid out on this server (the host's part in SharePoint).</summary>
        public bool ApplicationContentApplied { get; private set; }

        /// <summary>
        /// Applies at once, in memory, to each web application. The real method starts a timer job
        /// that writes web.config on the servers.
        /// </summary>
        public void ApplyWebConfigModifications()
        {
            foreach (SPWebApplication application in WebApplications)
            {
                application.ApplyWebConfigModifications();
            }
        }

        public void ApplyApplicationContentToLocalServer()
        {
            // Only the flag is set here; the real method copies the application pages and
            // resources onto this server.
            ApplicationContentApplied = true;
        }
    }

    public class SPServiceInstance
    {
        public SPObjectStatus Status { get; set; }
    }

    public class SPWebServiceInstance : SPServiceInstance
    {
        public static SPWebServiceInstance LocalAdministration
        {
            get { return SPFarm.Local.AdministrationInstance; }
        }
    }

    public class SPWebApplication
    {
        private readonly string baseConfig;
        private List<SPWebConfigModification> savedModifications = new List<SPWebConfigModification>();

        internal SPWebApplication(SPWebService service, XElement application)
        {
            WebService = service;
            Id = (Guid)application.Attribute("Id");
            Name = (string)application.Attribute("Name");
            Url = (string)application.Attribute("Url");
            baseConfig = application.Element("configuration").ToString();
            foreach (XElement database in application.Elements("ContentDatabase"))
            {
                ContentDatabases.Add(new SPContentDatabase(database));
            }
            foreach (XElement site in application.Elements("Site"))
            {
                Sites.Add(new SPSite(this, site));
            }
            ApplyWebConfigModifications();
        }

        public Guid Id { get; }
        public string Name { get; }
        public string Url { get; }
        public SPWebService WebService { get; }
        public SPFarm Farm { get { return WebService.Farm; } }
        public Collection<SPWebConfigModification> WebConfigModifications { get; } = new Collection<SPWebConfigModification>();
        public SPContentDatabaseCollection ContentDatabases { get; } = new SPContentDatabaseCollection();
        public List<SPSite> Sites { get; } = new List<SPSite>();

        /// <summary>The web.config as the saved modifications were last applied to it.</summary>
        public XmlDocument WebConfig { get; private set; }

        /// <summary>Saves the web application: its web.config modifications as they are now are what is applied.</summary>
        public void Update()
        {
            savedModifications = WebConfigModifications.ToList();
        }

        internal void ApplyWebConfigModifications()
        {
            XmlDocument config = new XmlDocument();
            config.LoadXml(baseConfig);
            foreach (SPWebConfigModification modification in savedModifications.OrderBy(m => m.Sequence))
            {
                XmlElement parent = config.SelectSingleNode(modification.Path) as XmlElement;
                if (parent == null)
                {
                    continue;
                }
                if (modification.Type == SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute)
                {
                    parent.SetAttribute(modification.Name, modification.Value);
                }
                else if (parent.SelectSingleNode(modification.Name) == null)
                {
                    XmlDocumentFragment node = config.CreateDocumentFragment();
                    node.InnerXml = modification.Value;
                    parent.AppendChild(node);
                }
            }
            WebConfig = config;
        }
    }

    public class SPWebApplicationCollection : List<SPWebApplication>
    {
        public SPWebApplication this[Guid id]
        {
            get { return Find(a => a.Id == id) ?? throw new SPException("Web application " + id + " not found."); }
        }
    }

    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType { EnsureChildNode, EnsureAttribute, EnsureSection }

        public SPWebConfigModification(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }
        public string Path { get; }
        public string Owner { get; set; }
        public uint Sequence { get; set; }
        public SPWebConfigModificationType Type { get; set; }
        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            SPWebConfigModification other = obj as SPWebConfigModification;
            return other != null && other.Name == Name && other.Path == Path && other.Owner == Owner
                && other.Sequence == Sequence && other.Type == Type && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return (Name + "|" + Path).GetHashCode();
        }
    }

    public class SPContentDatabase
    {
        internal SPContentDatabase(XElement database)
        {
            Id = (Guid)database.Attribute("Id");
            Name = (string)database.Attribute("Name");
            CurrentSiteCount = (int)database.Attribute("CurrentSiteCount");
            MaximumSiteCount = (int)database.Attribute("MaximumSiteCount");
            WarningSiteCount = (int)database.Attribute("WarningSiteCount");
        }

        public Guid Id { get; }
        public string Name { get; }
        public int CurrentSiteCount { get; internal set; }
        public int MaximumSiteCount { get; }
        public int WarningSiteCount { get; }
        public SPObjectStatus Status { get; set; }

        public void Update()
        {
            // In memory: changes stand as soon as they are made.
        }
    }

    public class SPContentDatabaseCollection : List<SPContentDatabase>
    {
        public SPContentDatabase this[Guid id]
        {
            get { return Find(d => d.Id == id) ?? throw new SPException("Content database " + id + " not found."); }
        }
    }
}
