// Stand-in for the ERP host: amount in the base currency (a DB decimal with the base currency's 2 decimals).
using System;
using PX.Data;

namespace PX.Objects.CM
{
    public class PXDBBaseCuryAttribute : PXDBDecimalAttribute
    {
        public const int BaseCuryPrecision = 2;

        public PXDBBaseCuryAttribute() : base(BaseCuryPrecision) { }

        public PXDBBaseCuryAttribute(Type ledgerID) : this() { LedgerField = ledgerID; }

        public PXDBBaseCuryAttribute(Type ledgerID, Type branchID) : this() { LedgerField = ledgerID; BranchField = branchID; }

        public Type LedgerField { get; }
        public Type BranchField { get; }
    }
}
