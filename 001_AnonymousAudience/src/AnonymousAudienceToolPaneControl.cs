#define DEBUG

using System;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.Office.Server.WebControls;


namespace AnonymousAudience
{
    /// <summary>
    /// This class provides the properties tool pane control when editing filtered
    /// WebParts.
    /// </summary>
    public class AnonymousAudienceToolPaneControl : Panel, IToolPaneControl
    {
        /// <summary>
        /// Stores an instante of the AudienceEditor class.
        /// </summary>
        private AudienceEditor audienceEditor;
        
        /// <summary>
        /// Stores an instance of the CheckBox which allows administrators to target
        /// audiences for anonymous users only.
        /// </summary>
        private CheckBox checkbox;

        /// <summary>
        /// Constructs the basic components of the IToolPaneControl.  These include
        /// a new AudienceEditor and CheckBox.
        /// </summary>
        public AnonymousAudienceToolPaneControl()
        {
            // Creates the tool pane components.
            this.audienceEditor = new AudienceEditor();
            // Only global audiences, distribution lists and SharePoint groups can be picked.
            this.audienceEditor.Types = AudienceEditor.AudienceType.GlobalAudience |
                                        AudienceEditor.AudienceType.DL |
                                        AudienceEditor.AudienceType.SharePointGroup;
            // Matches the semicolon-separated format that Text reads and writes.
            this.audienceEditor.EntitySeparator = ';';
            this.audienceEditor.MultiSelect = true;
            this.audienceEditor.AllowTypeIn = true;
            this.Controls.Add(audienceEditor);
            this.checkbox = new CheckBox();
            this.checkbox.Text = "Anonymous Users Only?";
            this.Controls.Add(checkbox);
        }
        
        /// <summary>
        /// Gets or sets the text of the selected audiences.
        /// </summary>
        /// <value>The audience(s) to target this WebPart at, separated by semicolions.</value>
        public string Text
        {
            get
            {
                // DEBUG is defined at the top of this file, so these traces are written in every
                // build.
                Debug.WriteLine(DateTime.Now.ToString() + "\t-\t get_Text called");
                try
                {
                    // When checked, the marker string replaces any audiences still held in the
                    // editor.
                    if (this.checkbox.Checked)
                    {
                        return Strings.Anonymous;
                    }
                    else
                    {
                        return this.audienceEditor.Text;
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(DateTime.Now.ToString() + "\t-\t " + e.ToString());
                }
                // Reached only when reading fails, so callers get an empty string instead of an
                // exception.
                return string.Empty;
            }
            set
            {
                Debug.WriteLine(DateTime.Now.ToString() + "\t-\t set_Text called");
                try
                {
                    // This is an exact, case-sensitive match. The editor keeps its previous text,
                    // which the getter ignores while the box is checked.
                    if (value == Strings.Anonymous)
                    {
                        this.checkbox.Checked = true;                        
                    }
                    else
                    {
                        // Cleared so the getter returns the editor text again.
                        this.checkbox.Checked = false;
                        this.audienceEditor.Text = value;
                    } 
                }
                catch (Exception e)
                {
                    Debug.WriteLine(DateTime.Now.ToString() + "\t-\t " + e.ToString());
                }
            }
        }
    }
}
