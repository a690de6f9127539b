/*
 * Adds one read to the generic operations: every resource, sorted by label.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Brimedor.Repositories
{
    public class ResourceRepository : RepositoryBase<Resource>
    {
        #region Constructors
        public ResourceRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion

        #region Methods
        public async Task<IEnumerable<Resource>> GetAllResource()
        {
            // The whole table is read without paging and untracked. Edited resources must go
            // through Update to be saved.
            var data = await _context.Resources
                .AsNoTracking()
                .OrderBy(r => r.Label)
                .ToListAsync();

            return data;
        }
        #endregion
    }
}
