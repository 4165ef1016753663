/*
 * Maps security data through an Entity Framework database-first context that exposes a user view
 * and a stored procedure returning fingerprint templates. SecurityDatabase builds a new
 * SecurityContext, hands it to its base class, and reads through the Context it exposes. Both of
 * its methods call ToList, so each query runs at once and callers receive in-memory lists.
 */
namespace Lannera.Afx.Services.Security
{
    using System.Collections.Generic;
    
    public class Pr_GetUserFingerprintTemplates_Result
    {
        public long UserID { get; set; }
        public string KnownAs { get; set; }
        public string Email { get; set; }
        public byte[] FingerPrintTemplate { get; set; }
    }
}
namespace Lannera.Afx.Services.Security
{
    using System.Collections.Generic;
    using System.Linq;
    using Lannera.Afx.ComponentModel;

    public class SecurityDatabase : Database<SecurityContext>
    {
        public SecurityDatabase()
            : base(new SecurityContext())
        {
        }

        public IEnumerable<Vw_User> GetUsers()
        {
            // Leaves out the user whose UserID is 1 and sorts the rest by KnownAs, for example [3
            // "Zed", 1 "Admin", 2 "Amy"] gives [2 "Amy", 3 "Zed"].
            return Context.Vw_Users.Select(g => g).Where(a => a.UserID != 1).OrderBy(a => a.KnownAs).ToList();
        }

        public List<Pr_GetUserFingerprintTemplates_Result> GetUserFingerprintTemplates()
        {
            // An ObjectResult can be enumerated only once, so it is copied into a list here before
            // it is returned.
            return Context.Pr_GetUserFingerprintTemplates().ToList();
        }
    }
}
namespace Lannera.Afx.Services.Security
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public class SecurityContext : DbContext
    {
        public SecurityContext()
            : base("name=SecurityContext")
        {
            Configuration.LazyLoadingEnabled = false;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throws so that the context fails instead of building a model from the classes, since
            // the mapping is expected to come from model metadata.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<Vw_User> Vw_Users { get; set; }

        public virtual System.Data.Entity.Core.Objects.ObjectResult<Pr_GetUserFingerprintTemplates_Result> Pr_GetUserFingerprintTemplates()
        {
            // Calls the function import by name, so the string must match the name in the model
            // mapping.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Pr_GetUserFingerprintTemplates_Result>("Pr_GetUserFingerprintTemplates");
        }
    }
}
namespace Lannera.Afx.Services.Security
{
    using System.Collections.Generic;
    
    public class Vw_User
    {
        public long UserID { get; set; }
        public short UserStatusID { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
        public string KnownAs { get; set; }
        public string Email { get; set; }
    }
}
