/*
 * UserProfile maps the UserProfile table, which UsersContext reaches through DefaultConnection.
 * InitializeSimpleMembershipAttribute creates that database and binds WebSecurity to these same
 * table and column names.
 */
namespace DICOMWorklistManager.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;
    using System.Web.Security;
    using WebMatrix.WebData;

    [Table("UserProfile")]
    public class UserProfile
    {
        /// <summary>
        /// The database generates UserId on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int UserId { get; set; }
        public string UserName { get; set; }
    }

    public class UsersContext : DbContext
    {
        public UsersContext()
            : base("DefaultConnection")
        {
        }

        public DbSet<UserProfile> UserProfiles { get; set; }
    }
}
