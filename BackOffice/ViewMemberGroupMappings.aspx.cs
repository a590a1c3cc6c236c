/*
 * Lists the claim mapping rules for a single identity provider and member group, both identified
 * by the query string as linked from the grouped provider view. BindMappings fetches the rules
 * from the mapping service and binds them to one repeater. BindMapping fills each row, and
 * DeleteMapping removes a rule and rebinds. MemberGroupMappingView is the per-group item that the
 * grouped view binds its outer repeater to.
 */
namespace umbraco
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Web;
    using umbraco.ACSExtensions;
    using umbraco.BasePages;
    using umbraco.BusinessLogic;
    using umbraco.uicontrols;
    using System.Web.UI.WebControls;

    /// <summary>
    /// When built by the grouped view, Mappings holds at least one rule, because empty groups get a
    /// placeholder there.
    /// </summary>
    public class MemberGroupMappingView
    {
        public int MemberGroupId { get; set; }

        public string MemberGroupName { get; set; }

        public IEnumerable<MappingRule> Mappings { get; set; }
    }

    public partial class ViewMemberGroupMappings : UmbracoEnsuredPage
    {
        private MappingRuleService mappingRuleService = new MappingRuleService();

        // This is the panel containing the title and tabs.
        protected UmbracoPanel MainPanel;

        // Contains all mappings
        protected Pane Pane1;

        // The mappings for the identity provider.
        protected Repeater MappingsRepeater;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request binds; postbacks rely on view state until DeleteMapping
            // rebinds.
            if (!this.Page.IsPostBack)
            {
                string identityProviderName = HttpContext.Current.Request.QueryString["identityProviderName"];
                string memberGroupName = HttpContext.Current.Request.QueryString["memberGroupName"];

                this.MainPanel.Text = "Business Identity Providers -> " + HttpUtility.HtmlEncode(identityProviderName) + " -> " + HttpUtility.HtmlEncode(memberGroupName);
                this.BindMappings();
            }
        }

        public void BindMappings()
        {
            string identityProviderId = HttpContext.Current.Request.QueryString["identityProviderId"];
            string identityProviderName = HttpContext.Current.Request.QueryString["identityProviderName"];
            // int.Parse throws if memberGroupId is missing or not an integer, so this page needs
            // the id in its query string.
            int memberGroupId = int.Parse(HttpContext.Current.Request.QueryString["memberGroupId"], CultureInfo.InvariantCulture);
            string memberGroupName = HttpContext.Current.Request.QueryString["memberGroupName"];

            // No placeholder rule is added here, so a group without rules renders no rows at all.
            var mappings = this.mappingRuleService.RetrieveMappingsByMemberGroup(
                new IdentityProviderInfo { Id = identityProviderId, Name = identityProviderName }, 
                new MemberGroupInfo { Id = memberGroupId, Name = memberGroupName });
            
            this.MappingsRepeater.DataSource = mappings;
            this.MappingsRepeater.DataBind();
        }

        public void BindMapping(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Literal claimType = (Literal)e.Item.FindControl("ClaimType");
                Literal claimValue = (Literal)e.Item.FindControl("ClaimValue");
                Button editButton = (Button)e.Item.FindControl("EditButton");
                Button deleteButton = (Button)e.Item.FindControl("DeleteButton");
                MappingRule mapping = (MappingRule)e.Item.DataItem;

                claimType.Text = HttpUtility.HtmlEncode(mapping.ClaimType);
                claimValue.Text = HttpUtility.HtmlEncode(mapping.ClaimValue);

                // Only show edit and delete buttons if there is a rule
                if (!string.IsNullOrEmpty(claimType.Text))
                {
                    editButton.CommandArgument = mapping.Id.ToString();
                    editButton.PostBackUrl = "EditMemberGroupMapping.aspx?mappingId=" + mapping.Id;
                    editButton.Text = ui.Text("edit");
                    deleteButton.CommandArgument = mapping.Id.ToString();
                    // The rule name is JavaScript-encoded so quotes in it stay inside the confirm
                    // text.
                    deleteButton.OnClientClick = "return confirm(\"" + ui.Text("confirmdelete") + " '" + HttpUtility.JavaScriptStringEncode(mapping.Name) + "' mapping rule ?\")";
                    deleteButton.Text = ui.Text("delete");
                }
                else
                {
                    editButton.Visible = false;
                    deleteButton.Visible = false;
                }
            }
        }

        public void DeleteMapping(object sender, CommandEventArgs e)
        {
            Guid mappingId = Guid.Empty;

            // A command argument that is not a Guid deletes nothing and rebinds nothing.
            if (Guid.TryParse(e.CommandArgument.ToString(), out mappingId))
            {
                this.mappingRuleService.DeleteMapping(mappingId);
                // Rebinding after the delete refreshes the list, since Page_Load does not bind on
                // postback.
                this.BindMappings();
            }
        }
    }
}
