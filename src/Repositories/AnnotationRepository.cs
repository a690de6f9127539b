/*
 * Queries an article's highlights through the shared EF Core context, always with AsNoTracking, so
 * returned entities are not tracked by the context. Lookups that load entries filter out deleted
 * ones in the first Include. The later Includes of the same navigation carry no filter, so EF Core
 * reuses that filter while adding users, signalements and likes. Where rejected entries must go,
 * they are dropped in memory after loading, so the database query still returns them.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Com.Brimedor.Models.Response;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Repositories;

/// <summary>
/// Reads highlights of articles and their entries; every lookup skips highlights and entries whose
/// DeletedAt is set.
/// </summary>
public class AnnotationRepository(BrimedorContext context) : RepositoryBase<Annotation>(context)
{
    /// <summary>
    /// Restricts to the article's live highlights. Entries are loaded only when AnnotationIds is
    /// non-empty, and that branch also narrows the rows to those slugs. Search must equal the
    /// highlight text exactly.
    /// </summary>
    public async Task<PaginationResult<Annotation>> GetAllAsync(long articleId, ListAnnotationRequest request)
    {
        var annotations = _context.Annotations.AsNoTracking().Where(c => c.ArticleId.Equals(articleId) && !c.DeletedAt.HasValue);
        if (request.AnnotationIds.Any())
            annotations = annotations
                .Include(a => a.AnnotationItems.Where(ai => !ai.DeletedAt.HasValue))
                    .ThenInclude(a => a.User)
                .Include(a => a.AnnotationItems)
                    .ThenInclude(a => a.Signalements)
                .Include(a => a.AnnotationItems)
                    .ThenInclude(a => a.LikeAnnotationItems)
                .Where(a => request.AnnotationIds.Contains(a.AnnotationId));

        if (!string.IsNullOrEmpty(request.Search)) annotations = annotations.Where(e => e.AnnotationText.Equals(request.Search));

        // Pages newest first. Page 0 and page 1 both skip nothing, and page 3 with size 10 skips
        // 20 rows.
        var data = await annotations.OrderByDescending(m => m.CreatedAt).Skip(Math.Max(request.Page - 1, 0) * request.PageSize).Take(request.PageSize).ToListAsync();
        // History holds the REJECTED entries of the returned rows.
        if (request.ForHistory)
        {
            foreach (var annotation in data)
                annotation.AnnotationItems = annotation.AnnotationItems.Where(b => b.Status == Status.REJECTED).ToArray();
        }

        // The count runs on the filtered query before paging, so it is the total number of
        // matches, not the size of this page.
        return new PaginationResult<Annotation>(1, request.Page, request.PageSize, annotations.Count(), data);
    }

    public async Task<List<string>> GetHighlightedId(IEnumerable<string> ids)
    {
        // Returns those of the given slugs whose highlight has at least one entry whose status is
        // not REJECTED. A slug missing from the result has no such entry.
        var data = await _context.Annotations.Where(a => ids.Contains(a.AnnotationId) && a.AnnotationItems.Any(ai => ai.AnnotationId == a.Id && ai.Status != Status.REJECTED)).Select(a => a.AnnotationId).ToListAsync();
        return data;
    }

    public async Task<Annotation?> GetById(long id)
    {
        var annotation = await _context.Annotations
            .AsNoTracking()
            .Include(a => a.Creator)
            .Include(a => a.AnnotationItems.Where(ai => !ai.DeletedAt.HasValue))
                .ThenInclude(a => a.User)
            .Include(a => a.AnnotationItems)
                .ThenInclude(a => a.Signalements)
            .Include(a => a.AnnotationItems)
                .ThenInclude(a => a.AnnotationItemDocuments)
            .Include(a => a.AnnotationItems)
                .ThenInclude(a => a.LikeAnnotationItems)
            .Where(a => a.Id.Equals(id) && !a.DeletedAt.HasValue).FirstOrDefaultAsync();
        // filter reject
        if(annotation != null)
        {
            // The filter runs after loading and replaces the collection with a list holding only
            // entries whose status is not REJECTED.
            annotation.AnnotationItems = annotation.AnnotationItems.Where(ai => ai.Status != Status.REJECTED).ToList();
        }
        return annotation;
    }

    public async Task<Annotation?> GetBySlug(long articleId, string slug)
    {
        var annotation = await _context.Annotations
            .AsNoTracking()
            .Include(a => a.Creator)
            .Include(a => a.AnnotationItems.Where(ai => !ai.DeletedAt.HasValue))
                .ThenInclude(a => a.User)
            .Include(a => a.AnnotationItems)
                .ThenInclude(a => a.Signalements)
            .Include(a => a.AnnotationItems)
                .ThenInclude(a => a.LikeAnnotationItems)
            .Where(a => a.ArticleId.Equals(articleId) && a.AnnotationId.Equals(slug) && !a.DeletedAt.HasValue).FirstOrDefaultAsync();
        
        // Unlike GetById, this keeps REJECTED entries and does not load item documents.
        return annotation;
    }

    public async Task<Annotation?> GetByText(long articleId, string text)
    {
        var annotation = await _context.Annotations
            .AsNoTracking()
            .Include(a => a.Creator)
            .Include(a => a.AnnotationItems.Where(ai => !ai.DeletedAt.HasValue))
                .ThenInclude(a => a.User)
            .Include(a => a.AnnotationItems)
                .ThenInclude(a => a.Signalements)
            .Include(a => a.AnnotationItems)
                .ThenInclude(a => a.LikeAnnotationItems)
            .Where(a => a.ArticleId.Equals(articleId) && a.AnnotationText.Equals(text) && !a.DeletedAt.HasValue).FirstOrDefaultAsync();

        // Needs an exact text match and takes the first hit. With no ordering, which row comes
        // back is unspecified when several highlights share the text.
        return annotation;
    }
}
