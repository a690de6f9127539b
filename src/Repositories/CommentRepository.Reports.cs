/*
 * Finds the comments of one article that have been signaled, grouped per comment, by joining
 * comments to their signalements in a single database query.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Brimedor.Repositories
{
    public partial class CommentRepository : RepositoryBase<Comment>
    {
        #region Methods
        /// <summary>
        /// The result has one list per signaled comment, and each list holds that comment once per
        /// signalement. For example, comment 7 with three signalements gives a list of three
        /// entries for comment 7. The inner join leaves out comments with no signalement, and an
        /// article with none at all gives an empty result.
        /// </summary>
        public async Task<IEnumerable<List<Comment>>> GetAllSignaledComment(long articleId)
        {
            var data = await (from c in _context.Comments
                            join s in _context.Signalements on c.Id equals s.CommentId
                            where c.ArticleId == articleId
                            group c by c.Id into commentGroup
                            select commentGroup.ToList()).ToListAsync();
            return data;
        }
        #endregion
    }
}
