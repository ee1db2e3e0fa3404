// Stand-in for the ERP host: users, roles, user-role links and e-mail notification templates.
using System;
using PX.Data;

namespace PX.SM
{
    [Serializable]
    [PXCacheName("User")]
    public class Users : IBqlTable
    {
        public abstract class pKID : PX.Data.BQL.BqlGuid.Field<pKID> { }
        [PXDBGuid(true, IsKey = true)]
        public virtual Guid? PKID { get; set; }

        public abstract class username : PX.Data.BQL.BqlString.Field<username> { }
        [PXDBString(64, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Login")]
        public virtual string Username { get; set; }

        public abstract class fullName : PX.Data.BQL.BqlString.Field<fullName> { }
        [PXDBString(255, IsUnicode = true)]
        public virtual string FullName { get; set; }
    }

    [Serializable]
    [PXCacheName("Role")]
    public class Roles : IBqlTable
    {
        public abstract class rolename : PX.Data.BQL.BqlString.Field<rolename> { }
        [PXDBString(64, IsKey = true, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Role Name")]
        public virtual string Rolename { get; set; }

        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
        [PXDBString(255, IsUnicode = true)]
        public virtual string Descr { get; set; }

        /// <summary>Selector over role names (data only).</summary>
        public class RolesSelectorAttribute : PXSelectorAttribute
        {
            public RolesSelectorAttribute() : base(typeof(Search<Roles.rolename>))
            {
                DescriptionField = typeof(Roles.descr);
            }
        }
    }

    [Serializable]
    [PXCacheName("User Role")]
    public class UsersInRoles : IBqlTable
    {
        public abstract class username : PX.Data.BQL.BqlString.Field<username> { }
        [PXDBString(64, IsKey = true, IsUnicode = true)]
        [PXDefault]
        public virtual string Username { get; set; }

        public abstract class rolename : PX.Data.BQL.BqlString.Field<rolename> { }
        [PXDBString(64, IsKey = true, IsUnicode = true)]
        [PXDefault]
        public virtual string Rolename { get; set; }
    }

    /// <summary>
    /// This stub has no body column for the template text, unlike the real notification table; only
    /// the name and subject are stored.
    /// </summary>
    [Serializable]
    [PXCacheName("Notification")]
    public class Notification : IBqlTable
    {
        public abstract class notificationID : PX.Data.BQL.BqlInt.Field<notificationID> { }
        [PXDBIdentity(IsKey = true)]
        public virtual int? NotificationID { get; set; }

        public abstract class name : PX.Data.BQL.BqlString.Field<name> { }
        [PXDBString(255, IsUnicode = true)]
        public virtual string Name { get; set; }

        public abstract class subject : PX.Data.BQL.BqlString.Field<subject> { }
        [PXDBString(255, IsUnicode = true)]
        public virtual string Subject { get; set; }
    }
}
