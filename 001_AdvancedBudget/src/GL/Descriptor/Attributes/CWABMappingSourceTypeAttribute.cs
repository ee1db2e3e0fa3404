/*
 * Holds two attributes. The mapping source type list repeats the four budget line source codes and
 * adds a Detail code for EmployeeBudget, SubledgerGroup and BusinessAccount. The second attribute
 * is an unbound integer company field. It stores an organization ID and shows the organization
 * code through the COMPANY dimension selector. By default it offers every organization, and a
 * caller can pass a search to narrow the list, as the budget filter does with ledger-linked
 * organizations.
 */
using System;
using PX.Data;
using PX.Objects.CM;

namespace AdvancedBudget.GL.Descriptor.Attributes
{
    public class CWABMappingSourceTypeAttribute : PXStringListAttribute
    {
        public const string Manually = "Manually";
        public const string EmployeeBudget = "EmployeeBudget";
        public const string EmployeeBudgetDetail = "EmployeeBudgetDetail";
        public const string SubledgerGroup = "SubledgerGroup"; // general subledger group
        public const string SubledgerGroupDetail = "SubledgerGroupDetail";
        public const string BusinessAccount = "BusinessAccount";
        public const string BusinessAccountDetail = "BusinessAccountDetail";

        /// <summary>
        /// Values and labels pair by position. For example, "EmployeeBudgetDetail" displays as
        /// "Employee Budget Detail", and "SubledgerGroup" displays as "General Subledger Budget".
        /// </summary>
        public CWABMappingSourceTypeAttribute()
            : base(new[] { Manually, EmployeeBudget, SubledgerGroup, EmployeeBudgetDetail, SubledgerGroupDetail, BusinessAccount, BusinessAccountDetail },
                  new[] { Manually, "Employee Subledger Budget", "General Subledger Budget", "Employee Budget Detail", "Subledger Group Detail", "Business Account", "Business Account Detail" })
        { }

        /// <summary>
        /// The BQL constants for the shared codes carry the same strings as the budget line source
        /// list, so either set matches the same stored values.
        /// </summary>
        public sealed class manually : PX.Data.BQL.BqlString.Constant<manually>
        {
            public manually() : base(Manually) { }
        }

        public sealed class employeeBudget : PX.Data.BQL.BqlString.Constant<employeeBudget>
        {
            public employeeBudget() : base(EmployeeBudget) { }
        }

        public sealed class employeeBudgetDetail : PX.Data.BQL.BqlString.Constant<employeeBudgetDetail>
        {
            public employeeBudgetDetail() : base(EmployeeBudgetDetail) { }
        }

        public sealed class subledgerGroup : PX.Data.BQL.BqlString.Constant<subledgerGroup>
        {
            public subledgerGroup() : base(SubledgerGroup) { }
        }

        public sealed class businessAccount : PX.Data.BQL.BqlString.Constant<businessAccount>
        {
            public businessAccount() : base(BusinessAccount) { }
        }

        public sealed class businessAccountDetail : PX.Data.BQL.BqlString.Constant<businessAccountDetail>
        {
            public businessAccountDetail() : base(BusinessAccountDetail) { }
        }

        public sealed class subledgerGroupDetail : PX.Data.BQL.BqlString.Constant<subledgerGroupDetail>
        {
            public subledgerGroupDetail() : base(SubledgerGroupDetail) { }
        }
    }

    /// <summary>
    /// PXInt and PXUIField on the class become part of this aggregate attribute. Any field using it
    /// is therefore an unbound integer labelled "Company" with the COMPANY field class.
    /// </summary>
    [PXInt]
    [PXUIField(DisplayName = "Company", FieldClass = "COMPANY")]
    public sealed class CWABUnboundOrganizationAttribute : PX.Objects.GL.AcctSubAttribute
    {
        /// <summary>
        /// The default search returns every organization ID with no filtering.
        /// </summary>
        public CWABUnboundOrganizationAttribute() : this(typeof(Search<PX.Objects.GL.DAC.Organization.organizationID>))
        { }

        /// <summary>
        /// The searchType must return Organization.organizationID, because that is the stored
        /// value. The user sees organizationCD, and the lookup columns show the code and the name.
        /// </summary>
        public CWABUnboundOrganizationAttribute(Type searchType)
        {
            _Attributes.Add(new PXDimensionSelectorAttribute("COMPANY",
                   searchType,
                   typeof(PX.Objects.GL.DAC.Organization.organizationCD),
                   new Type[] {
                                typeof(PX.Objects.GL.DAC.Organization.organizationCD),
                                typeof(PX.Objects.GL.DAC.Organization.organizationName)
                   })
            {
                // CacheGlobal keeps the selector's rows in a shared cache. ValidComboRequired
                // rejects a typed value that does not match a record from the search.
                CacheGlobal = true,
                ValidComboRequired = true,
                DescriptionField = typeof(PX.Objects.GL.DAC.Organization.organizationName)
            });
            // Initialize runs after the selector is added to _Attributes, so the aggregate sets
            // itself up with that selector included.
            this.Filterable = true;
            Initialize();
        }
    }
}
