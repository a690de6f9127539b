/*
 * Reads signalements. It lists a comment's signalements with the reporting user, and loads one
 * signalement with the comment or annotation item it targets and the related article. The load
 * works either as a single untracked query or, in LoadData, as explicit loads on an instance the
 * caller already has.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Brimedor.Repositories
{
    public class SignalementRepository : RepositoryBase<Signalement>
    {

        #region Constructors
        public SignalementRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion

        #region Methods
        public async Task<IEnumerable<Signalement>> GetAllOfComment(long id)
        {

            // Gives every signalement whose CommentId matches, each with its User, or an empty
            // list. The results are untracked.
            var data = await _context.Signalements
              .AsNoTracking()
              .Include(c => c.User)
              .Where(c => c.CommentId == id)
              .ToListAsync();
            return data;
        }

        /// <summary>
        /// Runs one synchronous query per reference. The nested loads run only after the first two,
        /// and only for a target that was found, because Entry cannot take null.
        /// </summary>
        public void LoadData(Signalement signalement)
        {
            _context.Entry(signalement).Reference(s => s.Comment).Load();
            _context.Entry(signalement).Reference(s => s.AnnotationItem).Load();
            if (signalement.Comment != null)
            {
                _context.Entry(signalement.Comment).Reference(c => c.Article).Load();
            }
            if (signalement.AnnotationItem != null)
            {
                _context.Entry(signalement.AnnotationItem).Reference(c => c.Annotation).Load();
                // This expects the item's Annotation to have been found by the previous load.
                _context.Entry(signalement.AnnotationItem.Annotation).Reference(a => a.Article).Load();
            }
        }
        /// <summary>
        /// Loads the comment and its article, or the annotation item with its annotation and article,
        /// and returns null for an unknown id.
        /// </summary>
        public async Task<Signalement> GetById(long id)
        {
            // EF Core leaves a missing Comment or AnnotationItem as null without failing the
            // query, so one query serves both kinds of signalement.
            var data = await _context.Signalements.AsNoTracking()
                .Include(s => s.Comment).ThenInclude(c => c.Article)
                .Include(s => s.AnnotationItem).ThenInclude(i => i.Annotation).ThenInclude(a => a.Article)
                .Where(s => s.Id == id).FirstOrDefaultAsync();
            return data;
        }
        #endregion
    }
}
