/*
 * Declares a hidden approver record type built on ApproverEmployee. It redeclares some BQL field
 * classes and overrides AcctCD and AcctName only to change their database attributes and captions,
 * so approver lists show assignee wording.
 */
using PX.Data;
using PX.Data.BQL;
using PX.Objects.CS;
using PX.Objects.EP;
using PX.SM;
using System;

namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXHidden]
    public class CWABApproverEmployee : ApproverEmployee
    {
        public abstract class defContactID : PX.Data.BQL.BqlInt.Field<defContactID> { }
        public abstract class userID : PX.Data.BQL.BqlGuid.Field<userID> { }
        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }

        /// <summary>
        /// AcctCD is bound as a 30-character Unicode key column with an empty input mask, so the
        /// cache identifies these rows by it.
        /// </summary>
        [PXDBString(30, IsUnicode = true, IsKey = true, InputMask = "")]
        [PXUIField(DisplayName = "Assignee ID")]
        public override String AcctCD { get => base.AcctCD; set => base.AcctCD = value; }
        public abstract class acctCD : PX.Data.BQL.BqlString.Field<acctCD> { }

        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Assigned To")]
        public override String AcctName { get => base.AcctName; set => base.AcctName = value; }
        public abstract class acctName : PX.Data.BQL.BqlString.Field<acctName> { }
    }
}
