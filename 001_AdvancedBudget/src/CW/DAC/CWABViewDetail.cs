/*
 * Defines the detail lines of a view. Each row belongs to a CWABView through ViewId and maps an
 * auto-numbered column to an account of the events subledger type, with a description and a
 * one-character value. Rows have their own identity key, and the foreign key ties them to the
 * header.
 */
using System;
using PX.Data;
using PX.Objects.GL;
using PX.Data.ReferentialIntegrity.Attributes;
using PX.Objects.CS;
using AdvancedBudget.CW.Descriptor.Attributes;
using AdvancedBudget.CW.Graphs;
using AdvancedBudget.Common.DAC;
using AdvancedBudget.GL.CacheExtensions;

namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXPrimaryGraph(typeof(CWABViewMaint))]
    [PXCacheName("General Subledger Configuration")]
    public class CWABViewDetail : BaseCache, IBqlTable
    {
        #region ViewDetailId

        /// <summary>
        /// The database assigns this identity on insert. The key does not include ViewId, so rows
        /// are unique by this number alone.
        /// </summary>
        [PXDBIdentity(IsKey = true)]
        public virtual int? ViewDetailId { get; set; }
        public abstract class viewDetailId : PX.Data.BQL.BqlInt.Field<viewDetailId> { }

        #endregion

        #region ViewId
        /// <summary>
        /// Copied from the current CWABView's ViewId, so details must be inserted while a header is
        /// current. PXForeignReference registers FK.ViewId for referential integrity checks.
        /// </summary>
        [PXDBString(20, IsUnicode = true)]
        [PXDBDefault(typeof(CWABView.viewId))]
        [PXForeignReference(typeof(FK.ViewId))]
        public virtual string ViewId { get; set; }
        public abstract class viewId : PX.Data.BQL.BqlString.Field<viewId> { }

        #endregion

        #region Column 
        /// <summary>
        /// Numbered from the sequence named in CWABAssumptionSetup using the business date, and the
        /// mask upper-cases up to 15 characters.
        /// </summary>
        [PXDBString(15, InputMask = ">CCCCCCCCCCCCCCC", IsUnicode = true)]
        [AutoNumber(
            typeof(Search<CWABAssumptionSetup.eventColumnNumberingSequenceId>), 
            typeof(AccessInfo.businessDate))]
        [PXUIField(DisplayName = "Column", Visibility = PXUIVisibility.SelectorVisible)]
        public virtual string Column { get; set; }
        public abstract class column : PX.Data.BQL.BqlString.Field<column> { }
        #endregion

        #region Account

        /// <summary>
        /// Required and limited to accounts the user may access whose subledger type equals the
        /// events constant. It is also validated by CWABViewDetailAccountUnique.
        /// </summary>
        [PXDefault]
        [Account(null, typeof(
            Search<Account.accountID,
                Where2<
                    Match<Current<AccessInfo.userName>>,
                    And<Where<CWABAccountExt.usrCWABBudgetSubledgerType,
                        Equal<CWABBudgetSubledgerTypeAttribute.events>>>>>),
                    DescriptionField = typeof(Account.description), DisplayName = "Account", Required = true)]
        [CWABViewDetailAccountUnique]
        public virtual int? Account { get; set; }
        public abstract class account : PX.Data.BQL.BqlInt.Field<account> { }

        #endregion

        #region Description

        /// <summary>
        /// Defaults to the chosen account's description, and a blank value fails on save.
        /// </summary>
        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDefault(typeof(Search<Account.description, Where<Account.accountID, Equal<Current<account>>>>),
             PersistingCheck = PXPersistingCheck.NullOrBlank)]
        public virtual string Description { get; set; }
        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }

        #endregion

        #region Value
        /// <summary>
        /// Defaults to "P", and the field is also governed by CWABViewDetailValue.
        /// </summary>
        [PXDefault("P")]
        [PXDBString(1, IsFixed = true)]
        [PXUIField(DisplayName = "Value")]
        [CWABViewDetailValue]
        public virtual string Value { get; set; }
        public abstract class value : PX.Data.BQL.BqlString.Field<value> { }
        #endregion

        public class PK : PrimaryKeyOf<CWABViewDetail>.By<viewDetailId>
        {
            public static CWABViewDetail Find(PXGraph graph, int? viewDetailId) => FindBy(graph, viewDetailId);
        }

        public static class FK
        {
            public class ViewId : CWABView.PK.ForeignKeyOf<CWABViewDetail>.By<viewId> { }
        }
    }
}
