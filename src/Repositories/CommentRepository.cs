/*
 * Reads comments through the context without change tracking and skips any row whose DeletedAt is
 * set. One query returns an article's comments with author, documents, likes and reports loaded.
 * The other returns a single comment with its article.
 */
using Microsoft.EntityFrameworkCore;
using Com.Brimedor.Entities;
using Com.Brimedor.Domains.Entities;

namespace Com.Brimedor.Repositories
{
	public partial class CommentRepository : RepositoryBase<Comment>
	{
		public CommentRepository(BrimedorContext context) : base(context)
		{ }			

        public async Task<IEnumerable<Comment>> GetAllOfArticle(long id)
        {
            return await _context.Comments.AsNoTracking()
                .Include(c => c.User)
                .Include(c => c.CommentDocuments)
                .Include(c => c.LikeCommentaires)
                .Include(c => c.Signalements)
                .Where(c => c.ArticleId == id
                    && !c.DeletedAt.HasValue)
                .ToListAsync();
        }

        /// <summary>
        /// Returns null when no row has this id or that comment is soft-deleted.
        /// </summary>
        public async Task<Comment?> GetById(long id)
        {
            return await _context.Comments.AsNoTracking()
                .Include(c => c.Article)
                .Where(c => c.Id == id
                    && !c.DeletedAt.HasValue)
                .FirstOrDefaultAsync();
        }
    }
}
