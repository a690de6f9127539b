using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;

namespace Com.Brimedor.Repositories
{
    /// <summary>
    /// Annotation items have the generic repository operations and one lookup with their
    /// annotation and its article.
    /// </summary>
    public class AnnotationItemRepository : RepositoryBase<AnnotationItem>
    {
        #region Constructors
        public AnnotationItemRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion

        /// <summary>
        /// The item with its annotation and the annotation's article, or null.
        /// </summary>
        public async Task<AnnotationItem?> GetById(long id)
        {
            return await _context.AnnotationItems.AsNoTracking()
                .Include(i => i.Annotation).ThenInclude(a => a.Article)
                .Where(i => i.Id == id && !i.DeletedAt.HasValue)
                .FirstOrDefaultAsync();
        }
    }
}
