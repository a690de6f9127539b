/*
 * Gives themes the generic RepositoryBase operations over the context passed in.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
    public class ThemeRepository : RepositoryBase<Theme>
    {
        #region Constructors
        public ThemeRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion
    }
}
