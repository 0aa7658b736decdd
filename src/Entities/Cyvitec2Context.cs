/*
 * Entity Framework Core context that maps the back end's tables on MariaDB through the MySQL
 * provider, with ProcedureCallInterceptor rewriting reader commands before they run. OnConfiguring
 * chooses the connection and provider for each context instance. OnModelCreating configures the
 * relationships that need explicit setup: the licence held by one user, the licence each
 * licence-scoped record was created under, and a guest's two links to countries keyed by short
 * name.
 */
using System;
using Microsoft.EntityFrameworkCore;
using ObdaLin.Stubs;

namespace ObdaLin.Entities
{
    /// <summary>
    /// The database of the back end. The connection string comes from CYVITEC2_CONNECTION, else
    /// the database on localhost.
    /// </summary>
    public class Cyvitec2Context : DbContext
    {
        /// <summary>
        /// Licence and Country have no set here, but the Entity calls in OnModelCreating still put
        /// them in the model.
        /// </summary>
        public DbSet<User> User { get; set; }
        public DbSet<AdminInvitation> AdminInvitation { get; set; }
        public DbSet<AdminPermissionForHouse> AdminPermissionForHouse { get; set; }
        public DbSet<Agency> Agency { get; set; }
        public DbSet<Group> Group { get; set; }
        public DbSet<Guest> Guest { get; set; }
        public DbSet<House> House { get; set; }
        public DbSet<HouseMalfunction> HouseMalfunction { get; set; }
        public DbSet<Room> Room { get; set; }
        public DbSet<RoomMalfunction> RoomMalfunction { get; set; }
        public DbSet<Sleep> Sleep { get; set; }
        public DbSet<Payment> Payment { get; set; }
        public DbSet<ErrorLog> ErrorLog { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Api.Sql in the tests reads the same variable with the same fallback, so the test SQL
            // and the server see one database.
            var connection = Environment.GetEnvironmentVariable("CYVITEC2_CONNECTION")
                ?? "Server=localhost;Database=Cyvitec2;User=cyvitec;Password=cyvitec";
            // The retrying strategy buffers query results, so a query may run while another is read.
            optionsBuilder.UseMySql(connection, new MariaDbServerVersion(new Version(10, 11)), o => o.EnableRetryOnFailure())
                .AddInterceptors(new ProcedureCallInterceptor());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // One-to-one with the foreign key OwnerId on Licence, so the licence is the dependent
            // side and a user has at most one.
            modelBuilder.Entity<Licence>().HasOne(l => l.Owner).WithOne(u => u.Licence).HasForeignKey<Licence>(l => l.OwnerId);
            modelBuilder.Entity<AdminInvitation>().HasOne(ai => ai.NewUser).WithMany(u => u.AdminInvitation).HasForeignKey(ai => ai.NewUserId);
            // This line and the six after it tie each record to the licence it was created under
            // through CreatedUnderLicence, with one collection per kind on Licence.
            modelBuilder.Entity<Agency>().HasOne(e => e.CreatedUnderLicenceNavigation).WithMany(l => l.Agency).HasForeignKey(e => e.CreatedUnderLicence);
            modelBuilder.Entity<Group>().HasOne(e => e.CreatedUnderLicenceNavigation).WithMany(l => l.Group).HasForeignKey(e => e.CreatedUnderLicence);
            modelBuilder.Entity<Guest>().HasOne(e => e.CreatedUnderLicenceNavigation).WithMany(l => l.Guest).HasForeignKey(e => e.CreatedUnderLicence);
            modelBuilder.Entity<HouseMalfunction>().HasOne(e => e.CreatedUnderLicenceNavigation).WithMany(l => l.HouseMalfunction).HasForeignKey(e => e.CreatedUnderLicence);
            modelBuilder.Entity<Payment>().HasOne(e => e.CreatedUnderLicenceNavigation).WithMany(l => l.Payment).HasForeignKey(e => e.CreatedUnderLicence);
            modelBuilder.Entity<RoomMalfunction>().HasOne(e => e.CreatedUnderLicenceNavigation).WithMany(l => l.RoomMalfunction).HasForeignKey(e => e.CreatedUnderLicence);
            modelBuilder.Entity<Sleep>().HasOne(e => e.CreatedUnderLicenceNavigation).WithMany(l => l.Sleep).HasForeignKey(e => e.CreatedUnderLicence);
            modelBuilder.Entity<Country>().HasKey(c => c.ShortName);
            // Guest points at Country twice, through Country and AddrCountry, so each navigation
            // is paired with its own collection and key; EF cannot pair two navigations to one
            // type by convention.
            modelBuilder.Entity<Guest>().HasOne(g => g.CountryNavigation).WithMany(c => c.GuestCountryNavigation).HasForeignKey(g => g.Country);
            modelBuilder.Entity<Guest>().HasOne(g => g.AddrCountryNavigation).WithMany(c => c.GuestAddrCountryNavigation).HasForeignKey(g => g.AddrCountry);
        }
    }
}
