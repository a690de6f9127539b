/*
 * Declares one DbSet for each stored entity, and in OnModelCreating sets the keys and relations
 * that Entity Framework Core conventions would not find by themselves. Users are keyed by UserId
 * with a unique Email index, followers by the article-and-user pair, and resources by their label.
 * Each document collection is tied to its own nullable foreign key on the shared Document table,
 * and three themes are seeded with fixed ids.
 */
using Com.Brimedor.Domains.Entities;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Entities
{
    /// <summary>
    /// The PostgreSQL context that every repository shares (ILike queries need Npgsql).
    /// </summary>
    public class BrimedorContext(DbContextOptions<BrimedorContext> options) : DbContext(options)
    {
        public DbSet<User> Users { get; set; }
        public DbSet<Article> Articles { get; set; }
        public DbSet<Comment> Comments { get; set; }
        public DbSet<Contributor> Contributors { get; set; }
        public DbSet<Signalement> Signalements { get; set; }
        public DbSet<Annotation> Annotations { get; set; }
        public DbSet<AnnotationItem> AnnotationItems { get; set; }
        public DbSet<Notification> Notifications { get; set; }
        public DbSet<Resource> Resources { get; set; }
        public DbSet<Document> Documents { get; set; }
        public DbSet<Follower> Followers { get; set; }
        public DbSet<Supporter> Supporters { get; set; }
        public DbSet<Theme> Themes { get; set; }
        public DbSet<Vote> Votes { get; set; }
        public DbSet<LikeCommentaire> LikeCommentaires { get; set; }
        public DbSet<LikeAnnotationItem> LikeAnnotationItems { get; set; }
        public DbSet<PasswordResetToken> PasswordResetTokens { get; set; }
        public DbSet<ScheduledMail> ScheduledMails { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<User>().HasKey(u => u.UserId);
            // Two users with the same e-mail cannot both be saved; the second insert fails at
            // SaveChanges.
            modelBuilder.Entity<User>().HasIndex(u => u.Email).IsUnique().HasDatabaseName("IX_Users_Email");
            // Every Document whose UserId matches belongs to this collection when it is loaded,
            // whatever its Type.
            modelBuilder.Entity<User>().HasMany(u => u.BibliographySources).WithOne().HasForeignKey(d => d.UserId);
            modelBuilder.Entity<Article>().HasOne(a => a.Owner).WithMany().HasForeignKey(a => a.OwnerId);
            modelBuilder.Entity<Article>().HasMany(a => a.ArticleDocuments).WithOne().HasForeignKey(d => d.ArticleId);
            modelBuilder.Entity<Comment>().HasMany(c => c.CommentDocuments).WithOne().HasForeignKey(d => d.CommentId);
            modelBuilder.Entity<Contributor>().HasMany(c => c.ContributorDocuments).WithOne().HasForeignKey(d => d.ContributorId);
            modelBuilder.Entity<AnnotationItem>().HasMany(i => i.AnnotationItemDocuments).WithOne().HasForeignKey(d => d.AnnotationItemId);
            // Needed because CreatedBy does not follow the Creator-Id naming that convention looks
            // for.
            modelBuilder.Entity<Annotation>().HasOne(a => a.Creator).WithMany().HasForeignKey(a => a.CreatedBy);
            // Notification has two navigations to User, so both foreign keys are named here; by
            // convention they would be ambiguous.
            modelBuilder.Entity<Notification>().HasOne(n => n.Sender).WithMany().HasForeignKey(n => n.SenderId);
            modelBuilder.Entity<Notification>().HasOne(n => n.Receiver).WithMany().HasForeignKey(n => n.ReceiverId);
            // A composite key, so the pair of article and user can appear only once.
            modelBuilder.Entity<Follower>().HasKey(f => new { f.ArticleId, f.UserId });
            modelBuilder.Entity<Resource>().HasKey(r => r.Label);
            // Seed rows with fixed ids 1 to 3, inserted when EnsureCreated builds a new database.
            modelBuilder.Entity<Theme>().HasData(
                new Theme { Id = 1, Name = "Sciences" },
                new Theme { Id = 2, Name = "Histoire" },
                new Theme { Id = 3, Name = "Arts" });
        }
    }
}
