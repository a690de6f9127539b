/*
 * Groups one repository per entity type, all built on a single shared BrimedorContext, so changes
 * staged through any of them share one change tracker. Callers stage inserts, updates and deletes
 * through the repositories and then call Complete to write them all at once. Load fills a
 * reference navigation on demand, and Dispose ends the context. After Dispose, neither the unit of
 * work nor any of its repositories can be used.
 */
using Com.Brimedor.Entities;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;


namespace Com.Brimedor.Repositories
{
    /// <summary>
    /// The class declares no interface, so a using statement cannot wrap it; callers must call
    /// Dispose themselves.
    /// </summary>
    public class UnitOfWork
    {
        #region Fields
        private readonly BrimedorContext _context;
        #endregion

        #region Properties

        public ScheduledMailRepository ScheduledMailRepository { get; private set; }


        public UserRepository UserRepository { get; private set; }


        public ArticleRepository ArticleRepository { get; private set; }


        public DocumentRepository DocumentRepository { get; private set; }


        public ContributorRepository ContributorRepository { get; private set; }


        public CommentRepository CommentRepository { get; private set; }


        public FollowerRepository FollowerRepository { get; private set; }

        public SupporterRepository SupporterRepository { get; private set; }

        public ThemeRepository ThemeRepository { get; private set; }

        public NotificationRepository NotificationRepository { get; private set; }

        public AnnotationRepository AnnotationRepository { get; private set; }

        public AnnotationItemRepository AnnotationItemRepository { get; private set; }
        public SignalementRepository SignalementRepository { get; private set; }

        public LikeCommentaireRepository LikeCommentaireRepository { get; private set; }

        public LikeAnnotationItemRepository LikeAnnotationItemRepository { get; private set; }

        public VoteRepository VoteRepository { get; private set; }

        public ResourceRepository ResourceRepository { get; private set; }

        public PasswordResetTokenRepository PasswordResetTokenRepository { get; private set; }

        #endregion
        #region Constuctors
        /// <summary>
        /// Each repository gets the same context instance, which is what lets Complete save changes
        /// staged through different repositories together.
        /// </summary>
        public UnitOfWork(BrimedorContext context)
        {
            _context = context;

            ScheduledMailRepository = new ScheduledMailRepository(context);

            UserRepository = new UserRepository(context);
            ArticleRepository = new ArticleRepository(context);
            DocumentRepository = new DocumentRepository(context);
            ContributorRepository = new ContributorRepository(context);
            CommentRepository = new CommentRepository(context);
            FollowerRepository = new FollowerRepository(context);
            SupporterRepository = new SupporterRepository(context);
            ThemeRepository = new ThemeRepository(context);
            NotificationRepository = new NotificationRepository(context);
            AnnotationRepository = new AnnotationRepository(context);
            AnnotationItemRepository = new AnnotationItemRepository(context);
            SignalementRepository = new SignalementRepository(context);
            LikeCommentaireRepository = new LikeCommentaireRepository(context);
            LikeAnnotationItemRepository = new LikeAnnotationItemRepository(context);
            VoteRepository = new VoteRepository(context);
            ResourceRepository = new ResourceRepository(context);
            PasswordResetTokenRepository = new PasswordResetTokenRepository(context);
        }
        /// <summary>
        /// Explicitly loads one reference navigation of entity with a synchronous query. For
        /// example, Load(signalement, s =&gt; s.Comment) fills signalement.Comment.
        /// </summary>
        public void Load<T, TProperty>(T entity, Expression<Func<T, TProperty>> property)
             where T : class
              where TProperty : class
        {
            _context.Entry(entity).Reference(property).Load();
        }
        #endregion
        #region Methods
        /// <summary>
        /// With a relational provider, SaveChanges writes every pending insert, update and delete
        /// in one transaction by default. If it throws, none of them is committed.
        /// </summary>
        public void Complete()
        {
            _context.SaveChanges();
        }
        /// <summary>
        /// Disposes the shared context, so every repository held here stops working.
        /// </summary>
        public void Dispose()
        {
            _context.Dispose();
        }

        public Task Rollback()
        {
            return Task.CompletedTask;
        }
        #endregion
    }
}
