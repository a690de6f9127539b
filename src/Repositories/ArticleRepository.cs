/*
 * Read-only article queries over the EF Core context, each excluding soft-deleted rows (those with
 * DeletedAt set). The filtered, paginated listing builds one query step by step and runs it twice:
 * once for the page and once for the total count. Single-article lookups load different related
 * data depending on the caller's need, and two time-based queries pick pending articles and
 * articles whose voting end is near.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Repositories
{
    public class ArticleRepository : RepositoryBase<Article>
    {
        public ArticleRepository(BrimedorContext context) : base(context)
        {
        }

        public async Task<PaginationResult<Article>> GetAllAsync(UserIdentity user, ListArticleRequest request)
        {
            // AsNoTracking means the returned entities are not tracked, so changes made to them
            // are not saved unless they are attached or updated again. Filters below are added
            // only when the matching request field is set, and they combine with AND.
            var queryable = _context.Articles.AsNoTracking()
                .Include(a => a.ArticleDocuments)
                .Include(a => a.Owner)
                .Include(a => a.Theme)
                .Include(a => a.Votes).Where(c => !c.DeletedAt.HasValue);
            if (!string.IsNullOrEmpty(request.Search))
            {
                // Uniquement avec postgres
                queryable = queryable.Where(e => (EF.Functions.ILike(e.Description,
                        string.Format("%{0}%", request.Search))
                    || EF.Functions.ILike(e.DescriptionDraft,
                        string.Format("%{0}%", request.Search)
                    )));
            }

            if (!string.IsNullOrEmpty(request.OwnerId))
            {
                queryable = queryable.Where(a => a.OwnerId.Equals(request.OwnerId));
            }

            if (request.Status.Any())
            {
                // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not
                // a Status member, so one bad value fails the whole request.
                var status = request.Status.ConvertAll(s => (Status)Enum.Parse(typeof(Status), s));

                queryable = queryable.Where(e => status.Contains(e.Status));
            }

            if (request.Resources.Any())
            {
                // OR semantics: an article matches if at least one of its Resources appears in the
                // requested list.
                queryable = queryable.Where(e => e.Resources.Any(r => request.Resources.Contains(r)));
            }

            if (request.ThemeId is not null)
            {
                queryable = queryable.Where(a => a.ThemeId.Equals((long)request.ThemeId));
            }


            var result = await queryable
                .OrderByDescending(m => m.CreatedAt)
                .ThenByDescending(m => m.UpdatedAt)
                .Skip(Math.Max(request.Page - 1, 0) * request.PageSize)
                .Take(request.PageSize).ToListAsync();

            // Count runs on the filtered query before Skip/Take, so it gives the total number of
            // matches, not the page length.
            return new PaginationResult<Article>(1, request.Page, request.PageSize, queryable.Count(), result);
        }


        public async Task<Article?> GetById(long id)
        {
            // Returns null when the id does not exist or the article is soft-deleted.
            // Contributors, supporters and followers are each loaded with their User.
            return await _context.Articles.AsNoTracking()
                .Include(a => a.ArticleDocuments)
                .Include(a => a.Comments)
                .Include(a => a.Owner)
                .Include(a => a.Theme).Include(a => a.Contributors)
                .ThenInclude(a => a.User).Include(a => a.Supporters)
                .ThenInclude(a => a.User).Include(a => a.Followers)
                .ThenInclude(a => a.User)
                .Where(c => c.Id.Equals(id) && !c.DeletedAt.HasValue).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Getthe article with the votes
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<Article?> GetArticleVote(long id)
        {
            return await _context.Articles.AsNoTracking()
                .Include(a => a.Votes)
                .Where(c => c.Id.Equals(id) && !c.DeletedAt.HasValue).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Get all the pending articles whose creation was at least 7 days ago
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<Article>> ArticlesCreesIlYa7JoursOuPlus()
        {
            return await _context.Articles.AsNoTracking()
                .Include(a => a.Votes)
                .Where(c => c.Status == Status.PENDING && !c.DeletedAt.HasValue && ((DateTime.UtcNow - c.CreatedAt).TotalDays >= 7)).ToListAsync();
        }

        /// <summary>
        /// Get all the articles whose voting period ends within the next 2 days and whose reminder has not been sent
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<Article>> GetAllArticleWhichVotingDelayToRemind()
        {
            // For example, an article started 6 days ago ends its 7-day period in 1 day and is
            // included, while one started 4 days ago ends in 3 days and is left out.
            var currentDate = DateTime.UtcNow;
            var currentDatePlus2Days = DateTime.UtcNow.AddDays(2); // date actuelle + 2 jours

            return await _context.Articles.AsNoTracking()
                .Include(a => a.Owner)
                .Include(a => a.Votes)
                .ThenInclude(v => v.User)
                .Where(a => a.StartDate.HasValue && // Assurez-vous que StartDate n'est pas null
                            a.StartDate.Value.AddDays(7) >= currentDate && // StartDate + 7 jours >= date actuelle
                            a.StartDate.Value.AddDays(7) <= currentDatePlus2Days && // StartDate + 7 jours <= date actuelle + 2 jours
                            !a.RemindVotingSent)
                .ToListAsync();
        }
    }
}
