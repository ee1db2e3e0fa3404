// Stand-in for the ERP host: access/context helpers reading companies and branches from the database.
using System;
using System.Linq;

namespace PX.Data
{
    public static class PXAccess
    {
        /// <summary>The company (Organization.OrganizationID) of a branch; null for an unknown or null branch.</summary>
        public static int? GetParentOrganizationID(int? branchID)
        {
            if (branchID == null) return null;
            object branch = PXDatabase.StoredRows(typeof(PX.Objects.GL.Branch))
                .FirstOrDefault(r => Equals(PXCache.GetRowValue(r, nameof(PX.Objects.GL.Branch.BranchID)), branchID));
            return branch == null ? null : (int?)PXCache.GetRowValue(branch, nameof(PX.Objects.GL.Branch.OrganizationID));
        }

        /// <summary>The code of a company; null for an unknown or null company.</summary>
        public static string GetOrganizationCD(int? organizationID)
        {
            if (organizationID == null) return null;
            object organization = PXDatabase.StoredRows(typeof(PX.Objects.GL.DAC.Organization))
                .FirstOrDefault(r => Equals(PXCache.GetRowValue(r, nameof(PX.Objects.GL.DAC.Organization.OrganizationID)), organizationID));
            return (string)(organization == null ? null : PXCache.GetRowValue(organization, nameof(PX.Objects.GL.DAC.Organization.OrganizationCD)));
        }

        /// <summary>The name of the user the code runs for.</summary>
        public static string GetUserName() => PXAccessInfoDefaults.UserName;
    }
}
