// Stand-in for the ERP host: assignment/approval interfaces of records.
namespace PX.Data.EP
{
    public interface IAssign
    {
        int? WorkgroupID { get; set; }
        int? OwnerID { get; set; }
    }
}
