/*
 * Reshapes budget line fields. It turns the branch into a disabled key field, limits account
 * choices to the current group's mask and the user's access rights, adds a stored status that
 * starts On Hold, and reads each line's account class from its account.
 */
using AdvancedBudget.GL.Descriptor.Attributes;
using PX.Data;
using PX.Objects.GL;

namespace AdvancedBudget.GL.CacheExtensions
{
    public sealed class CWABGLBudgetLineExt : PXCacheExtension<GLBudgetLine>
    {
        #region BranchID
        /// <summary>
        /// Replace removes the base branch attributes. The new Branch attribute marks the field as
        /// a key but disables it and drops the required check.
        /// </summary>
        [PXMergeAttributes(Method = MergeMethod.Replace), Branch(null, null, true, true, false, Enabled = false, Required = false, IsKey = true)]
        public new int? BranchID { get; set; }
        #endregion	

        #region AccountID
        /// <summary>
        /// Merge keeps the base AccountID attributes and adds this selector. It offers accounts
        /// whose accountCD matches the current group's wildcard mask and that Match allows for the
        /// current user, ordered by accountCD.
        /// </summary>
        [PXMergeAttributes(Method = MergeMethod.Merge)]
        [PXDimensionSelector("ACCOUNT",
            typeof(Search<Account.accountID,
                Where<Account.accountCD, Like<Current<SelectedGroup.accountMaskWildcard>>,
                    And<Match<Current<AccessInfo.userName>>>>,
                OrderBy<Asc<Account.accountCD>>>),
            typeof(Account.accountCD),
            DescriptionField = typeof(Account.description))]
        public new int? AccountID { get; set; }
        #endregion

        #region UsrCWABStatus
        /// <summary>
        /// Stored fixed-width status limited to the status list values. New lines default to On
        /// Hold, and users cannot edit it directly.
        /// </summary>
        [PXDBString(50, IsFixed = true)]
        [CWABBudgetLineStatus]
        [PXDefault(CWABBudgetLineStatusAttribute.Hold, PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Status", Visibility = PXUIVisibility.SelectorVisible, Enabled = false)]
        public string UsrCWABStatus { get; set; }
        public abstract class usrCWABStatus : PX.Data.BQL.BqlString.Field<usrCWABStatus> { }
        #endregion

        #region UsrCWABAccountClassID
        /// <summary>
        /// The account class is not stored on the line. PXDBScalar reads it in a subquery from the
        /// Account row that matches the line's accountID whenever lines are selected.
        /// </summary>
        [PXString(20, IsUnicode = true)]
        [PXUIField(DisplayName = "Account Class", Visibility = PXUIVisibility.SelectorVisible)]
        [PXDBScalar(typeof(Search<Account.accountClassID, Where<Account.accountID, Equal<GLBudgetLine.accountID>>>))]
        public string UsrCWABAccountClassID { get; set; }
        public abstract class usrCWABAccountClassID : PX.Data.BQL.BqlString.Field<usrCWABAccountClassID> { }
        #endregion
    }
}
