/*
 * Reads contributor records without change tracking and leaves out soft-deleted rows. The list
 * query starts from a base filter and narrows it with each request criterion that is set, then
 * sorts, pages and counts. The single lookup loads the user, the article and the documents.
 */
using Microsoft.EntityFrameworkCore;

using Com.Brimedor.Entities;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;

namespace Com.Brimedor.Repositories
{
	public class ContributorRepository : RepositoryBase<Contributor>
	{
		public ContributorRepository(BrimedorContext context) : base(context)
		{ }

        public async Task<PaginationResult<Contributor>> GetAllAsync(UserIdentity? user, ListContributionRequest request)
		{
			IQueryable<Contributor> queries = _context.Contributors.AsNoTracking()
				.Include(c => c.Article)
				.Include(a => a.ContributorDocuments)
				.Where(c => !c.DeletedAt.HasValue);

            if (!string.IsNullOrEmpty(request.Search))
                queries = queries.Where(e => EF.Functions.ILike(e.Fullname, string.Format("%{0}%", request.Search)));

            if (request.UserId != null)
				queries = queries.Where(c => c.UserId.Equals(request.UserId));

            if (request.OwnerId != null)
                queries = queries.Where(c => c.Article.OwnerId.Equals(request.OwnerId));

            if (request.Status.Any())
            {
                // Each status string must match an enum member name exactly, because Enum.Parse
                // throws on any other value.
                var status = request.Status.ConvertAll(s => (Status)Enum.Parse(typeof(Status), s));
                queries = queries.Where(e => status.Contains(e.Status));
            }

            if (request.Resources.Any())
                queries = queries.Where(e => request.Resources.Contains(e.Resource));

            if (request.ArticleId.HasValue)
                queries = queries.Where(c => c.ArticleId.Equals(request.ArticleId));

            var entities = await queries
				.OrderBy(m => m.Status)
				.ThenByDescending(m => m.CreatedAt)
				.Skip(Math.Max(request.Page - 1, 0) * request.PageSize)
                .Take(request.PageSize)
                .ToListAsync();

            // The total comes from a second, synchronous count over the filtered query before
            // paging.
            var result = new PaginationResult<Contributor>(1, request.Page, request.PageSize, queries.Count(), entities);

			return result;
        }

        public async Task<Contributor?> GetByIdAsync(long id)
        {
            return await _context.Contributors.AsNoTracking()
                .Include(c => c.User)
                .Include(c => c.Article)
                .Include(a => a.ContributorDocuments)
                .Where(c => c.Id.Equals(id)
                    && !c.DeletedAt.HasValue)
                .FirstOrDefaultAsync();
        }
    }
}
