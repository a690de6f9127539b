/*
 * Gives supporters the generic RepositoryBase operations over the context passed in.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
    public class SupporterRepository : RepositoryBase<Supporter>
    {
        #region Constructors
        public SupporterRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion
    }
}
