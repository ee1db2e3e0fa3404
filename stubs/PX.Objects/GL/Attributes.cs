// Stand-in for the ERP host: GL field attributes (account, subaccount, branch, period formatting, year selector).
using System;
using System.Linq;
using PX.Data;

namespace PX.Objects.GL
{
    /// <summary>
    /// Base of the application's key-field attributes: an aggregate of a DB (or unbound) int field,
    /// its UI settings, an optional default and a selector. Its properties forward to those parts.
    /// </summary>
    public class AcctSubAttribute : PXAggregateAttribute
    {
        protected int _UIAttrIndex = -1;
        protected int _SelAttrIndex = -1;
        protected int _DBAttrIndex = -1;
        protected int _DefAttrIndex = -1;

        protected T Part<T>() where T : class => _Attributes.OfType<T>().FirstOrDefault();

        public override void Initialize()
        {
            _UIAttrIndex = _Attributes.FindIndex(a => a is PXUIFieldAttribute);
            _SelAttrIndex = _Attributes.FindIndex(a => a is PXSelectorAttribute);
            _DBAttrIndex = _Attributes.FindIndex(a => a is PXDBFieldAttribute);
            _DefAttrIndex = _Attributes.FindIndex(a => a is PXDefaultAttribute);
        }

        public virtual string DisplayName
        {
            get => Part<PXUIFieldAttribute>()?.DisplayName;
            set { var ui = Part<PXUIFieldAttribute>(); if (ui != null) ui.DisplayName = value; }
        }

        public virtual PXUIVisibility Visibility
        {
            get => Part<PXUIFieldAttribute>()?.Visibility ?? PXUIVisibility.Undefined;
            set { var ui = Part<PXUIFieldAttribute>(); if (ui != null) ui.Visibility = value; }
        }

        public virtual bool Enabled
        {
            get => Part<PXUIFieldAttribute>()?.Enabled ?? true;
            set { var ui = Part<PXUIFieldAttribute>(); if (ui != null) ui.Enabled = value; }
        }

        public virtual bool Visible
        {
            get => Part<PXUIFieldAttribute>()?.Visible ?? true;
            set { var ui = Part<PXUIFieldAttribute>(); if (ui != null) ui.Visible = value; }
        }

        /// <summary>Required marks the UI field and makes the inner default check the value on save.</summary>
        public virtual bool Required
        {
            get => Part<PXUIFieldAttribute>()?.Required ?? false;
            set
            {
                var ui = Part<PXUIFieldAttribute>();
                if (ui != null) ui.Required = value;
                var def = Part<PXDefaultAttribute>();
                if (def != null) def.PersistingCheck = value ? PXPersistingCheck.Null : PXPersistingCheck.Nothing;
            }
        }

        public virtual PXPersistingCheck PersistingCheck
        {
            get => Part<PXDefaultAttribute>()?.PersistingCheck ?? PXPersistingCheck.Nothing;
            set { var def = Part<PXDefaultAttribute>(); if (def != null) def.PersistingCheck = value; }
        }

        public virtual Type DescriptionField
        {
            get => Part<PXSelectorAttribute>()?.DescriptionField;
            set { var sel = Part<PXSelectorAttribute>(); if (sel != null) sel.DescriptionField = value; }
        }

        public virtual bool IsKey
        {
            get => Part<PXDBFieldAttribute>()?.IsKey ?? false;
            set { var db = Part<PXDBFieldAttribute>(); if (db != null) db.IsKey = value; }
        }

        public virtual bool Filterable { get; set; }
    }

    /// <summary>An account field: int id, shown by account code.</summary>
    public class AccountAttribute : AcctSubAttribute
    {
        public AccountAttribute() : this(null, null) { }

        public AccountAttribute(Type searchType) : this(null, searchType) { }

        public AccountAttribute(Type branchID, Type searchType)
        {
            BranchField = branchID;
            _Attributes.Add(new PXDBIntAttribute());
            _Attributes.Add(new PXUIFieldAttribute { DisplayName = "Account", Visibility = PXUIVisibility.Visible });
            _Attributes.Add(new PXDimensionSelectorAttribute("ACCOUNT", searchType ?? typeof(Search<Account.accountID>), typeof(Account.accountCD))
            {
                DescriptionField = typeof(Account.description)
            });
            Initialize();
        }

        public Type BranchField { get; }
    }

    /// <summary>A subaccount field: int id, shown by subaccount code.</summary>
    public class SubAccountAttribute : AcctSubAttribute
    {
        public SubAccountAttribute() : this(null, null) { }

        public SubAccountAttribute(Type accountType) : this(accountType, null) { }

        public SubAccountAttribute(Type accountType, Type branchType, bool accountAndBranchRequired = false)
        {
            AccountField = accountType;
            BranchField = branchType;
            _Attributes.Add(new PXDBIntAttribute());
            _Attributes.Add(new PXUIFieldAttribute { DisplayName = "Subaccount", Visibility = PXUIVisibility.Visible });
            _Attributes.Add(new PXDimensionSelectorAttribute("SUBACCOUNT", typeof(Search<Sub.subID>), typeof(Sub.subCD))
            {
                DescriptionField = typeof(Sub.description)
            });
            Initialize();
        }

        public Type AccountField { get; }
        public Type BranchField { get; }
    }

    /// <summary>
    /// A branch field: int id shown by branch code; by default it takes the value of sourceType
    /// (the user's branch when none is given).
    /// </summary>
    public class BranchAttribute : AcctSubAttribute
    {
        /// <summary>
        /// onlyActive is accepted but ignored here, so the selector also offers inactive branches.
        /// In the real attribute, onlyActive limits the choice to active branches.
        /// </summary>
        public BranchAttribute(Type sourceType = null, Type searchType = null, bool addDefaultAttribute = true,
            bool onlyActive = true, bool useDefaulting = true)
        {
            _Attributes.Add(new PXDBIntAttribute());
            _Attributes.Add(new PXUIFieldAttribute { DisplayName = "Branch", Visibility = PXUIVisibility.Visible });
            _Attributes.Add(new PXDimensionSelectorAttribute("BRANCH", searchType ?? typeof(Search<Branch.branchID>), typeof(Branch.branchCD))
            {
                DescriptionField = typeof(Branch.acctName)
            });
            if (addDefaultAttribute)
            {
                _Attributes.Add(useDefaulting
                    ? new PXDefaultAttribute(sourceType ?? typeof(AccessInfo.branchID)) { PersistingCheck = PXPersistingCheck.Nothing }
                    : new PXDefaultAttribute { PersistingCheck = PXPersistingCheck.Nothing });
            }
            Initialize();
        }
    }

    /// <summary>Shows a period id "YYYYPP" as "PP-YYYY".</summary>
    public class FinPeriodIDFormattingAttribute : PXEventSubscriberAttribute
    {
        /// <summary>
        /// This stub subscribes to no field events, so a field marked with it keeps the raw
        /// "YYYYPP" value when read or written. In the real framework the attribute converts
        /// between the stored "YYYYPP" and the displayed "PP-YYYY" form as the field is read and
        /// set. Here only these static helpers do that conversion.
        /// </summary>
        public static string FormatForDisplay(string period)
            => period != null && period.Length == 6 ? period.Substring(4, 2) + "-" + period.Substring(0, 4) : period;

        public static string FormatForError(string period) => FormatForDisplay(period);
    }

    /// <summary>A year selector over the given search (data only).</summary>
    public class GenericFinYearSelectorAttribute : PXSelectorAttribute
    {
        public GenericFinYearSelectorAttribute(Type searchType) : base(searchType) { }
    }

    public interface IPeriod
    {
        string FinPeriodID { get; set; }
        DateTime? StartDate { get; set; }
        DateTime? EndDate { get; set; }
    }

    public interface IYear
    {
        string Year { get; set; }
        short? FinPeriods { get; set; }
    }
}

namespace PX.Objects.GL.Attributes
{
    using PX.Objects.GL.DAC;

    /// <summary>
    /// A company field: int id shown by company code. By default it takes the company of the
    /// user's branch (or the value found by defaultingSource).
    /// </summary>
    public class OrganizationAttribute : AcctSubAttribute
    {
        public OrganizationAttribute(bool onlyActive) : this(onlyActive, null, null) { }

        public OrganizationAttribute(bool onlyActive, Type searchType) : this(onlyActive, searchType, null) { }

        /// <summary>
        /// onlyActive is accepted but ignored in this stub, so inactive companies stay selectable.
        /// In the real attribute, onlyActive limits the choice to active companies.
        /// </summary>
        public OrganizationAttribute(bool onlyActive, Type searchType, Type defaultingSource)
        {
            _Attributes.Add(new PXDBIntAttribute());
            _Attributes.Add(new PXUIFieldAttribute { DisplayName = "Company", Visibility = PXUIVisibility.Visible });
            _Attributes.Add(new PXDimensionSelectorAttribute("COMPANY", searchType ?? typeof(Search<Organization.organizationID>),
                typeof(Organization.organizationCD))
            {
                DescriptionField = typeof(Organization.organizationName)
            });
            _Attributes.Add(new PXDefaultAttribute(defaultingSource
                ?? typeof(Search<Branch.organizationID, Where<Branch.branchID, Equal<Current<AccessInfo.branchID>>>>))
            {
                PersistingCheck = PXPersistingCheck.Nothing
            });
            Initialize();
        }
    }
}
