/*
 * Entity Framework context on the FileDeleteDB connection string with audit, job action and
 * plug-in tables; constructing it registers the seeding initializer.
 */
using System.Data.Entity;
using TorlaBex.Library.ModelsDB;


using TorlaBex.Library.DBEF;
using System.ComponentModel.Composition;

namespace TorlaBex.expDB.EF
{
    public class MainContext : DbContext
    {
        public MainContext()
            : base("name=FileDeleteDB")
        {
            // Any first use therefore creates and seeds a missing database.
            Database.SetInitializer(new MainContextInitializer());
        }
        public DbSet<pcAuditLog> Audits { get; set; }
        public DbSet<pcJobAction> JobActions { get; set; }
        public DbSet<pcPlugInValue> PlugIns { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
        }
    }

}
