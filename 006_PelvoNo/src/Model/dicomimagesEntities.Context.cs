/*
 * Entity Framework 6 context that exposes the archive, active, worklist, upload, configuration and
 * log-buffer tables of one database as DbSet collections. The connection string comes either from
 * application settings or from the caller. The model itself must come from mapping metadata,
 * because Code First model building is refused.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace PelvoNo.Model
{
    using System.Configuration;
    using PelvoNo;

    public class dicomimagesEntities : DbContext
    {
        /// <summary>
        /// Reads the "ConnectionString" key from appSettings. If the key is absent,
        /// AppSettingsReader throws instead of returning null, so this constructor cannot run
        /// without that setting.
        /// </summary>
        public dicomimagesEntities()
            : base(new AppSettingsReader().GetValue("ConnectionString", typeof(string)).ToString())
        {
        }
        public dicomimagesEntities(string connectionString)
            : base(connectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // EF calls this only when it must build the model from classes. Throwing here means
            // the connection string has to be an entity connection that carries the model
            // metadata; otherwise the first use of the context fails.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<arcimage> arcimages { get; set; }
        public virtual DbSet<arcpatient> arcpatients { get; set; }
        public virtual DbSet<arcseries> arcseries { get; set; }
        public virtual DbSet<arcstudy> arcstudies { get; set; }
        public virtual DbSet<image> images { get; set; }
        public virtual DbSet<patient> patients { get; set; }
        public virtual DbSet<series> series { get; set; }
        public virtual DbSet<study> studies { get; set; }
        public virtual DbSet<user> users { get; set; }
        public virtual DbSet<sftpuploadlog> sftpuploadlogs { get; set; }
        public virtual DbSet<cloudaccesscode> cloudaccesscodes { get; set; }
        public virtual DbSet<wlaetitle> wlaetitles { get; set; }
        public virtual DbSet<wlmanagerconfig> wlmanagerconfigs { get; set; }
        public virtual DbSet<wlmodality> wlmodalities { get; set; }
        public virtual DbSet<wlpatient> wlpatients { get; set; }
        public virtual DbSet<wlperformingphysician> wlperformingphysicians { get; set; }
        public virtual DbSet<wlproceduredescription> wlproceduredescriptions { get; set; }
        public virtual DbSet<wlprocedurelocation> wlprocedurelocations { get; set; }
        public virtual DbSet<wlprocedurereason> wlprocedurereasons { get; set; }
        public virtual DbSet<wlreferringphysician> wlreferringphysicians { get; set; }
        public virtual DbSet<wlrequestingphysician> wlrequestingphysicians { get; set; }
        public virtual DbSet<worklist> worklists { get; set; }
        public virtual DbSet<entity> entities { get; set; }
        public virtual DbSet<log> logs { get; set; }
        public virtual DbSet<dicomerrorlogbuffer> dicomerrorlogbuffers { get; set; }
        public virtual DbSet<dicomlogbuffer> dicomlogbuffers { get; set; }
        /// <summary>
        /// These two sets have singular property names, unlike the other buffers, so queries must
        /// use hl7errorlogbuffer and hl7logbuffer exactly as written.
        /// </summary>
        public virtual DbSet<hl7errorlogbuffer> hl7errorlogbuffer { get; set; }
        public virtual DbSet<hl7logbuffer> hl7logbuffer { get; set; }
        public virtual DbSet<serviceerrorlogbuffer> serviceerrorlogbuffers { get; set; }
        public virtual DbSet<servicelogbuffer> servicelogbuffers { get; set; }
    }
}
