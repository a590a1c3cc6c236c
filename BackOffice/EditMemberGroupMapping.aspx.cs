/*
 * Edits one stored mapping rule, found by the GUID in the mappingId query string. On the first
 * request it loads the rule through the service, shows its provider and group names HTML-encoded
 * in the panel title, and fills the three text boxes. On save it reloads the same rule, copies the
 * boxes into it and hands it back to AddMapping. Both paths go through RetrieveMapping, so a bad
 * mappingId throws before anything is shown or stored.
 */
namespace umbraco
{
    using System;
    using System.Web;
    using umbraco.ACSExtensions;
    using umbraco.BasePages;
    using umbraco.uicontrols;
    using System.Web.UI.WebControls;

    public partial class EditMemberGroupMapping : UmbracoEnsuredPage
    {
        private MappingRuleService mappingRuleService = new MappingRuleService();

        // This is the panel containing the title and tabs.
        protected UmbracoPanel MainPanel;

        // Contains the rule's fields.
        protected Pane Pane1;

        // The rule's fields.
        protected TextBox NameTextBox;

        protected TextBox ClaimTypeTextBox;

        protected TextBox ClaimValueTextBox;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Fill the boxes only on the first request: Page_Load runs before the save click
            // handler, so refilling them on postback would overwrite the user's edits.
            if (!this.Page.IsPostBack)
            {
                MappingRule mapping = this.RetrieveMapping();

                this.MainPanel.Text = "Business Identity Providers -> " + HttpUtility.HtmlEncode(mapping.IdentityProvider.Name) + " -> " + HttpUtility.HtmlEncode(mapping.MemberGroup.Name);
                this.NameTextBox.Text = mapping.Name;
                this.ClaimTypeTextBox.Text = mapping.ClaimType;
                this.ClaimValueTextBox.Text = mapping.ClaimValue;
            }
        }

        public void SaveMapping(object sender, EventArgs e)
        {
            MappingRule mapping = this.RetrieveMapping();
            mapping.Name = this.NameTextBox.Text;
            mapping.ClaimType = this.ClaimTypeTextBox.Text;
            mapping.ClaimValue = this.ClaimValueTextBox.Text;

            // A known id makes the add an edit of that rule.
            this.mappingRuleService.AddMapping(mapping);
        }

        private MappingRule RetrieveMapping()
        {
            // new Guid throws for a missing parameter or for text that is not a GUID.
            return this.mappingRuleService.RetrieveMapping(new Guid(HttpContext.Current.Request.QueryString["mappingId"]));
        }
    }
}
