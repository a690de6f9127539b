using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
    /// <summary>
    /// Contributors have only the generic repository operations.
    /// </summary>
    public class ContributorRepository : RepositoryBase<Contributor>
    {
        #region Constructors
        public ContributorRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion
    }
}
