// Stand-in for MOSS 2007's audiences (Microsoft.Office.Server), which cannot run here.
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.UI.WebControls;

namespace Microsoft.Office.Server.Audience
{
    public class AudienceManager
    {
        /// <summary>Shown when the current user is in any of the ';'-separated audiences (the principal's roles).</summary>
        public bool CheckRuntimeRender(string IsIncludedFilter)
        {
            IPrincipal user = HttpContext.Current == null ? null : HttpContext.Current.User;
            return user != null && IsIncludedFilter.Split(';').Select(a => a.Trim()).Any(a => a.Length > 0 && user.IsInRole(a));
        }
    }
}

namespace Microsoft.Office.Server.WebControls
{
    /// <summary>The audience picker, here a text entry of ';'-separated audiences.</summary>
    public class AudienceEditor : TextBox
    {
        [System.Flags]
        public enum AudienceType { GlobalAudience = 1, DL = 2, SharePointGroup = 4 }

        public AudienceType Types { get; set; }
        public char EntitySeparator { get; set; }
        public bool MultiSelect { get; set; }
        public bool AllowTypeIn { get; set; }
    }
}
