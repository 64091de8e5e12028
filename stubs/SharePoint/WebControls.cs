// Stand-in for SharePoint 2007's web controls, application page bases and utilities, on ASP.NET WebForms (Mono).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.Utilities
{
    /// <summary>
    /// Imitates the SharePoint types used here with plain ASP.NET controls. WebApplicationSelector
    /// picks a web application from the WebApplicationId query value.
    /// AdministrationDataSourceControl and CreateSitePage read that choice through the selector's
    /// CurrentItem. The create page then redirects back with the same query value, so the choice
    /// holds across requests. The menus and the web part zone write their own HTML.
    /// </summary>
    public enum SPRedirectFlags { Default, Static }

    public static class SPUtility
    {
        /// <summary>Ends the response with a redirect, as Response.Redirect(url, true) does.</summary>
        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            context.Response.Redirect(url, true);
            return true;
        }

        /// <summary>Writes the mail to the farm's pickup folder; says whether it was sent.</summary>
        public static bool SendEmail(SPWeb web, bool fAppendHtmlTag, bool fHtmlEncode, string to, string subject, string htmlBody)
        {
            try
            {
                SPFarm farm = web.Site.WebApplication.Farm;
                string body = fHtmlEncode ? HttpUtility.HtmlEncode(htmlBody) : htmlBody;
                Directory.CreateDirectory(farm.MailPickupDirectory);
                using (MailMessage mail = new MailMessage(farm.MailFrom, to, subject, fAppendHtmlTag ? "<html><body>" + body + "</body></html>" : body))
                using (SmtpClient smtp = new SmtpClient())
                {
                    mail.IsBodyHtml = true;
                    smtp.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    smtp.PickupDirectoryLocation = farm.MailPickupDirectory;
                    smtp.Send(mail);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : Page
    {
        protected virtual bool RequireSiteAdministrator
        {
            get { return false; }
        }
    }

    public class InputFormTextBox : TextBox
    {
    }

    public class SPGridView : GridView
    {
    }

    public class ToolBarButton : HyperLink
    {
    }

    public static class SPControl
    {
        /// <summary>
        /// The context argument is ignored here, so the web always comes from SPContext.Current,
        /// whereas SharePoint takes it from the context that is passed in.
        /// </summary>
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPContext.Current.Web;
        }
    }

    /// <summary>Lists the farm's content web applications; choosing one reloads the page with it.</summary>
    public class WebApplicationSelector : Control
    {
        public event EventHandler ContextChange;

        public string DefaultSelectionId { get; set; }
        public SPWebApplication CurrentItem { get; private set; }
        public string CurrentId { get { return CurrentItem.Id.ToString(); } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DataBind();
            string id = Page.Request.QueryString["WebApplicationId"] ?? DefaultSelectionId;
            SPWebApplicationCollection applications = SPWebService.ContentService.WebApplications;
            CurrentItem = string.IsNullOrEmpty(id) ? applications[0] : applications[new Guid(id)];
            ContextChange?.Invoke(this, EventArgs.Empty);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            foreach (SPWebApplication application in SPWebService.ContentService.WebApplications)
            {
                writer.Write(application == CurrentItem ? "<b>{0}</b> " : "<a href=\"?WebApplicationId={1}\">{0}</a> ",
                    HttpUtility.HtmlEncode(application.Name), application.Id);
            }
        }
    }

    /// <summary>Lists the content databases of the web application that the named selector has chosen.</summary>
    public class AdministrationDataSourceControl : DataSourceControl
    {
        public string SelectorId { get; set; }

        protected override DataSourceView GetView(string viewName)
        {
            return new ContentDatabaseView(this);
        }

        private class ContentDatabaseView : DataSourceView
        {
            private readonly AdministrationDataSourceControl owner;

            public ContentDatabaseView(AdministrationDataSourceControl owner) : base(owner, "")
            {
                this.owner = owner;
            }

            protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
            {
                WebApplicationSelector selector = (WebApplicationSelector)owner.NamingContainer.FindControl(owner.SelectorId);
                return selector.CurrentItem.ContentDatabases.Select(d => new
                {
                    Text = d.Name + " (" + d.Status + ")",
                    Value = "%7B" + d.Id.ToString().Replace("-", "%2D") + "%7D"
                }).ToList();
            }
        }
    }

    /// <summary>A list toolbar menu: its menu items are its child controls.</summary>
    public class ToolBarMenuButton : Control, INamingContainer
    {
        public string Text { get; set; }

        public MenuItemTemplate GetMenuItem(string id)
        {
            return (MenuItemTemplate)FindControl(id);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"{0}\"><b>{1}</b><ul>", ClientID, HttpUtility.HtmlEncode(Text));
            RenderChildren(writer);
            writer.Write("</ul></div>");
        }
    }

    public class MenuItemTemplate : Control
    {
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<li id=\"{0}\">{1}</li>", ClientID, HttpUtility.HtmlEncode(Text));
        }
    }

    public class NewMenu : ToolBarMenuButton
    {
    }

    public class UploadMenu : ToolBarMenuButton
    {
    }

    public class ActionsMenu : ToolBarMenuButton
    {
    }

    public class SettingsMenu : ToolBarMenuButton
    {
    }
}

namespace Microsoft.SharePoint.ApplicationPages
{
    /// <summary>Central administration's create-site-collection page.</summary>
    public class CreateSitePage : LayoutsPageBase
    {
        protected WebApplicationSelector Selector;
        protected InputFormTextBox TxtTitle;
        protected InputFormTextBox TxtUrl;

        /// <summary>Creates the site collection in the first Online content database with room, then redirects.</summary>
        protected void BtnCreateSite_Click(object sender, EventArgs e)
        {
            SPWebApplication application = Selector.CurrentItem;
            SPContentDatabase database = application.ContentDatabases.FirstOrDefault(
                d => d.Status == SPObjectStatus.Online && d.CurrentSiteCount < d.MaximumSiteCount)
                ?? throw new SPException("No content database of " + application.Name + " can take another site collection.");
            application.Sites.Add(new SPSite(application, application.Url.TrimEnd('/') + "/sites/" + TxtUrl.Text, TxtTitle.Text, database));
            SPUtility.Redirect(Request.Url.AbsolutePath + "?WebApplicationId=" + application.Id, SPRedirectFlags.Default, Context);
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public interface IToolPaneControl
    {
        string Text { get; set; }
    }

    public interface IRuntimeFilter2
    {
        IToolPaneControl GetToolPaneControl();
        bool CheckRuntimeRender(string IsIncludedFilter);
        ArrayList InitializeStrings(System.Globalization.CultureInfo cultureInfo);
        bool IsFilterActive();
        string ValidateIsIncludedFilter(string persistedString);
    }

    /// <summary>Renders its web parts' chrome and children, not the parts' own Render (Mono's WebPart cannot render its outer tag).</summary>
    public class WebPartZone : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            foreach (Control control in Controls)
            {
                if (!(control is WebPart))
                {
                    control.RenderControl(writer);
                    continue;
                }
                writer.Write("<div class=\"ms-WPBody\" id=\"{0}\">", control.ClientID);
                foreach (Control child in control.Controls)
                {
                    child.RenderControl(writer);
                }
                writer.Write("</div>");
            }
        }
    }
}
