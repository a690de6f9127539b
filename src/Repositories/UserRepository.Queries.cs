/*
 * Reads users that are not soft-deleted, either as a filtered, paged list or as one user by id.
 * Queries are untracked, so the returned entities are not change-tracked by the context.
 */
using System.Linq.Expressions;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Com.Brimedor.Models.Response;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Repositories;

public partial class UserRepository : RepositoryBase<Domains.Entities.User>
{
    public async Task<PaginationResult<Domains.Entities.User>> GetAllAsync(ListUserRequest request)
    {
        var query = _context.Users.AsNoTracking()
            .Where(c => !c.DeletedAt.HasValue);

        // Search is a case-insensitive substring match on first or last name, made by wrapping the
        // term in % wildcards.
        if (!String.IsNullOrEmpty(request.Search))
        {
            query = query.Where(e => EF.Functions.ILike(e.Firstname, string.Format("%{0}%", request.Search)) ||
                                     EF.Functions.ILike(e.Lastname, string.Format("%{0}%", request.Search)));
        }
        if (request.Role != null && request.Role.Count>0)
        {
            query = query
                .Where(e => request.Role.Contains(e.Role));
        }

        // The inner join keeps only users who own at least one article, and Distinct collapses
        // users who own several.
        if (request.PorteurProjetOnly)
        {
            query = query.Join(
                    _context.Articles,
                    user => user.UserId,
                    article => article.OwnerId,
                    (user, article) => user)
                .Distinct();
        }

        // Page values below 1 give the first page; for example, Page 3 with PageSize 20 skips 40
        // rows.
        List<Domains.Entities.User> values = await query
            .OrderBy(m => m.Firstname)
            .ThenByDescending(m => m.Lastname)
            .Skip(Math.Max(request.Page - 1, 0) * request.PageSize)
            .Take(request.PageSize)
            .ToListAsync();

        // The total comes from a second, synchronous count over the filtered query before paging.
        return new PaginationResult<Domains.Entities.User>(1, request.Page, request.PageSize, query.Count(), values);
    }

    public async Task<Domains.Entities.User?> GetUserByAddress(string address)
    {
        return await _context.Users.AsNoTracking()
                .Include(u => u.BibliographySources)
            .Where(c => c.UserId.Equals(address) && !c.DeletedAt.HasValue)
            .FirstOrDefaultAsync();
    }
}
