/*
 * Builds a printable page for a SharePoint list whose ID comes from the "list" query-string value.
 * If the ID is absent, it shows a message, adding a link back to the referring page when one is
 * known. On the first request it fills a dropdown with a placeholder followed by the list's view
 * titles. On postback it renders the chosen view as HTML and adds a script that opens the
 * browser's print dialog.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace PrintList
{
    public class Worker : LayoutsPageBase
    {
        protected Literal LiteralPageTitle;
        protected Literal LiteralMain;
        /// <summary>
        /// Index 0 is the placeholder, and the rest are view titles, so the selected text on
        /// postback is a view title.
        /// </summary>
        protected DropDownList ViewList;

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                // UrlDecode of a missing parameter returns null, so that case reaches the null
                // check below.
                string strListId = System.Web.HttpUtility.UrlDecode(this.Page.Request.QueryString["list"]);
                string strUrlReferer = this.Page.Request.ServerVariables["http_referer"];
                StringBuilder sbResult = new StringBuilder();

                if (strListId == null)
                {
                    this.LiteralPageTitle.Text = "Print List";
                    // A link back is offered only when the referer is non-blank, and it is
                    // attribute-encoded before going into the href.
                    if (strUrlReferer != null && strUrlReferer.Trim().Length > 0)
                    {
                        sbResult.Append("<p>The list ID parameter ('list') is missing from the address.<br>");
                        sbResult.Append("Please go to the list you want to print and try again.</p>");
                        sbResult.Append("<p><a href=\"" + System.Web.HttpUtility.HtmlAttributeEncode(strUrlReferer) + "\" title=\"Go Back\">Click here to go back to the page you came from</p>");
                    }
                    else
                    {
                        sbResult.Append("<p>The list ID parameter ('list') is missing from the address.<br>Please go to the list you want to print and try again.</p>");
                    }
                }
                else
                {
                    try
                    {
                        // The dropdown is filled only on the first request, so postbacks render
                        // the selection instead of adding the titles again.
                        if (!(this.Page.IsPostBack))
                        {
                            SPWeb oWebsite = SPControl.GetContextWeb(Context);
                            // A malformed ID makes the Guid constructor throw, and the inner catch
                            // reports it.
                            SPList oList = oWebsite.Lists[new Guid(strListId)];

                            this.LiteralPageTitle.Text = "Print " + System.Web.HttpUtility.HtmlEncode(oList.Title);

                            this.ViewList.Items.Add("Select a View...");

                            foreach (SPView oView in oList.Views)
                            {
                                this.ViewList.Items.Add(oView.Title);
                            }
                        }
                        else
                        {
                            SPWeb oWebsite = SPControl.GetContextWeb(Context);
                            SPList oList = oWebsite.Lists[new Guid(strListId)];
                            // The view is looked up by the same title text that was put into the
                            // dropdown.
                            SPQuery oQuery = new SPQuery(oList.Views[ViewList.Text]);

                            sbResult.Append(oList.RenderAsHtml(oQuery));
                            // The script runs in the browser after the rendered list, so the print
                            // dialog opens with the content already present.
                            sbResult.Append(@"<script type=""text/javascript"" language=""javascript"">window.print();</script>");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The report shows the list ID and selected view text, HTML-encoded, to
                        // help identify which input failed.
                        sbResult.Append("<p>There was an error loading the list information: <br />");
                        sbResult.Append(System.Web.HttpUtility.HtmlEncode(ex.Message));
                        sbResult.Append("<br/>");
                        sbResult.Append(System.Web.HttpUtility.HtmlEncode(strListId));
                        sbResult.Append("<br/>");
                        sbResult.Append(System.Web.HttpUtility.HtmlEncode(ViewList.Text));
                        sbResult.Append("</p>");
                    }
                }

                this.LiteralMain.Text = sbResult.ToString();
            }
            catch (Exception ex)
            {
                // Errors outside the inner try are written straight to the response, because
                // LiteralMain may not have been set.
                Response.Write(System.Web.HttpUtility.HtmlEncode(ex.Message));
            }
        }
    }
}
