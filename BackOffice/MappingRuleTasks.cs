/*
 * Creates and deletes member group mapping rules for backoffice tasks; the caller sets Alias, then
 * calls Save or Delete. Save splits Alias on '|' into provider, member group and claim fields,
 * adds a new rule through the service, and points ReturnUrl at its edit page. Delete reads Alias
 * as the rule's Guid and removes it.
 */
namespace umbraco
{
	using System;
	using System.Globalization;
	using umbraco.ACSExtensions;

	/// <summary>
	/// Tasks class for performing backoffice tasks for member group mappings.
	/// </summary>
	public class MappingRuleTasks : umbraco.interfaces.ITaskReturnUrl, umbraco.interfaces.ITask
	{
		private readonly MappingRuleService mappingRuleService;
		private int userId;
		private int taskTypeId;
		private string associatedAlias;
		private int parentNodeId;
		/// <summary>
		/// Stays empty until Save runs; Delete never sets it.
		/// </summary>
		private string returnUrl = string.Empty;

		public MappingRuleTasks()
		{
			this.mappingRuleService = new MappingRuleService();
		}

		public int UserId
		{
			set
			{
				this.userId = value;
			}
		}

		public int TypeID
		{
			get
			{
				return this.taskTypeId;
			}

			set
			{
				this.taskTypeId = value;
			}
		}

		public string Alias
		{
			get
			{
				return this.associatedAlias;
			}

			set
			{
				this.associatedAlias = value;
			}
		}

		public int ParentID
		{
			get
			{
				return this.parentNodeId;
			}

			set
			{
				this.parentNodeId = value;
			}
		}

		public string ReturnUrl
		{
			get
			{
				return this.returnUrl;
			}
		}

		public bool Save()
		{
			// Alias represents the mapping rule details, which includes the identity provider and the member group AND the claim details
			var mappingRuleParts = this.Alias.Split('|');
			// Alias needs at least six parts, or indexing throws; part 2 must parse as an
			// invariant-culture integer. Each call makes a new Guid, so saving the same Alias
			// twice adds two rules.
			var mappingRule = new MappingRule()
			{
				Id = Guid.NewGuid(), 
				IdentityProvider = new IdentityProviderInfo()
				{
					 Id = mappingRuleParts[0], 
					 Name = mappingRuleParts[1] 
				}, 
				MemberGroup = new MemberGroupInfo()
				{ 
					Id = int.Parse(mappingRuleParts[2], CultureInfo.InvariantCulture), 
					Name = mappingRuleParts[3] 
				},
				ClaimType = mappingRuleParts[4],
				ClaimValue = mappingRuleParts[5]
			};

			this.returnUrl = "members/EditMemberGroupMapping.aspx?mappingId=" + mappingRule.Id;

			this.mappingRuleService.AddMapping(mappingRule);

			return true;
		}

		public bool Delete()
		{
			// Here Alias must be a Guid string, otherwise the constructor throws.
			var mappingRuleId = new Guid(this.Alias);
			this.mappingRuleService.DeleteMapping(mappingRuleId);
			return true;
		}
	}
}
