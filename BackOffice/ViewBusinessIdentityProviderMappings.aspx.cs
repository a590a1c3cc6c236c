/*
 * Lists one identity provider's claim mapping rules, grouped by member group, with the provider id
 * and name taken from the query string. BindMappings asks the mapping service for each member
 * group's rules, adds a blank rule for groups with none, groups them into MemberGroupMappingView
 * items and binds the outer repeater. Each group's item then binds an inner repeater whose rows
 * get claim text and edit and delete buttons. DeleteMapping removes a rule and rebinds the whole
 * list.
 */
namespace umbraco
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using umbraco.ACSExtensions;
    using umbraco.BasePages;
    using umbraco.BusinessLogic;
    using umbraco.cms.businesslogic;
    using umbraco.cms.businesslogic.member;
    using umbraco.uicontrols;
    using System.Web.UI.WebControls;

    public partial class ViewBusinessIdentityProviderMappings : UmbracoEnsuredPage
    {
        private MappingRuleService mappingRuleService = new MappingRuleService();

        // This is the panel containing the title and tabs.
        protected UmbracoPanel MainPanel;

        // The panel pane.
        protected Pane Pane2;

        // The mappings for the identity provider.
        protected Repeater MemberGroupsMappingsRepeater;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Binding runs only on the first request; postbacks rebuild the repeaters from view
            // state, and DeleteMapping rebinds on its own.
            if (!this.Page.IsPostBack)
            {
                string identityProviderName = HttpContext.Current.Request.QueryString["identityProviderName"];

                this.MainPanel.Text = "Business Identity Providers -> " + HttpUtility.HtmlEncode(identityProviderName);

                this.BindMappings();
            }
        }

        public void BindMappings()
        {
            var mappings = new List<MappingRule>();
            string identityProviderId = HttpContext.Current.Request.QueryString["identityProviderId"];
            string identityProviderName = HttpContext.Current.Request.QueryString["identityProviderName"];

            // The service is queried once per member group, so every group appears in the list,
            // not only those that already have rules.
            foreach (MemberGroup memberGroup in MemberGroup.GetAll)
            {
                List<MappingRule> rules = this.mappingRuleService.RetrieveMappingsByMemberGroup(
                    new IdentityProviderInfo { Id = identityProviderId, Name = identityProviderName }, 
                    new MemberGroupInfo { Id = memberGroup.Id, Name = memberGroup.Text }).ToList();

                // no rules for this member group, so add in an empty rule
                if (rules.Count() == 0)
                {
                    // The placeholder has no claim type, so the group still gets a row while
                    // BindMapping hides that row's edit and delete buttons.
                    rules.Add(new MappingRule { IdentityProvider = new IdentityProviderInfo {Id = identityProviderId, Name = identityProviderName}, MemberGroup = new MemberGroupInfo { Id = memberGroup.Id, Name = memberGroup.Text }});
                }

                mappings.AddRange(rules);
            }

            // Grouping on Id and Name gives one view per member group. Example: group 3 with two
            // rules and group 5 with none yield two views, one holding the two rules and the other
            // holding only the placeholder.
            var memberGroupMappingsList = mappings.GroupBy(m => new { m.MemberGroup.Id, m.MemberGroup.Name }).Select(g => new MemberGroupMappingView
            {
                    MemberGroupName = g.Key.Name,
                    MemberGroupId = g.Key.Id,
                    Mappings = g.ToList()
            });

            this.MemberGroupsMappingsRepeater.DataSource = memberGroupMappingsList;
            this.MemberGroupsMappingsRepeater.DataBind();
        }

        public void BindMemberGroupMappings(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items carry no data item, so only data rows are filled.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Literal memberGroupTitle = (Literal)e.Item.FindControl("MemberGroupTitle");
                string identityProviderId = HttpContext.Current.Request.QueryString["identityProviderId"];
                string identityProviderName = HttpContext.Current.Request.QueryString["identityProviderName"];
                MemberGroupMappingView memberGroupMapping = (MemberGroupMappingView)e.Item.DataItem;
                string mappingsUrl = "ViewMemberGroupMappings.aspx?identityProviderId=" + HttpUtility.UrlEncode(identityProviderId) + "&identityProviderName=" + HttpUtility.UrlEncode(identityProviderName) + "&memberGroupId=" + memberGroupMapping.MemberGroupId + "&memberGroupName=" + HttpUtility.UrlEncode(memberGroupMapping.MemberGroupName);
                // The URL is HTML-encoded because it sits in an href attribute: each & becomes
                // &amp; in the markup and the browser reads it back as &.
                memberGroupTitle.Text = "Mappings for the <a href='" + HttpUtility.HtmlEncode(mappingsUrl) + "'>" + HttpUtility.HtmlEncode(memberGroupMapping.MemberGroupName) + "</a> group";
                Repeater mappingsRepeater = (Repeater)e.Item.FindControl("MappingsRepeater");
                mappingsRepeater.DataSource = memberGroupMapping.Mappings;
                mappingsRepeater.DataBind();
            }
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
                    // JavaScriptStringEncode escapes quotes in the rule name so it stays inside
                    // the confirm string; cancelling the dialog cancels the postback.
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

            // The argument is the rule id set in BindMapping; if it is not a Guid, nothing is
            // deleted and nothing is rebound.
            if (Guid.TryParse(e.CommandArgument.ToString(), out mappingId))
            {
                this.mappingRuleService.DeleteMapping(mappingId);
                this.BindMappings();
            }
        }
    }
}
