/*
 * A hidden variant of the ApprovedByEmployee record that shows approvers by account code and name.
 * It redeclares the BQL field classes so that queries can join or filter on this type separately
 * from its base. The two overridden properties only pass values to and from the base class. Their
 * attributes change the column sizes and the UI captions.
 */
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Data.BQL;
using PX.Objects.EP;
using System;
using AdvancedBudget.CW.DAC;

namespace AdvancedBudget.CW.DAC
{
    [Serializable]
    [PXHidden]
    public class CWABApprovedByEmployee : ApprovedByEmployee
    {
        #region DefContactID
        /// <summary>
        /// Declaring these field classes with new ties each field to CWABApprovedByEmployee, so a
        /// query can use this type alongside ApprovedByEmployee.
        /// </summary>
        public new abstract class defContactID : BqlType<IBqlInt, int>.Field<defContactID> { }
        #endregion

        #region UserID
        public new abstract class userID : BqlType<IBqlGuid, Guid>.Field<userID> { }
        #endregion

        #region BAccountID
        public new abstract class bAccountID : BqlType<IBqlInt, int>.Field<bAccountID> { }
        #endregion

        #region AcctCD

        /// <summary>
        /// AcctCD is a key here: a 30-character Unicode string with an empty input mask, so no
        /// input pattern is enforced.
        /// </summary>
        [PXDBString(30, IsKey = true, IsUnicode = true, InputMask = "")]
        [PXUIField(DisplayName = "Approved By (ID)")]
        public override string AcctCD
        {
            get
            {
                return base.AcctCD;
            }
            set
            {
                base.AcctCD = value;
            }
        }
        public new abstract class acctCD : BqlType<IBqlString, string>.Field<acctCD> { }
        #endregion

        #region AcctName

        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Approved By")]
        public override String AcctName
        {
            get
            {
                return base.AcctName;
            }
            set
            {
                base.AcctName = value;
            }
        }
        public new abstract class acctName : BqlType<IBqlString, string>.Field<acctName> { }
        #endregion
    }
}
