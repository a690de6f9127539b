using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
    /// <summary>
    /// Followers have only the generic repository operations.
    /// </summary>
    public class FollowerRepository : RepositoryBase<Follower>
    {
        #region Constructors
        public FollowerRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion
    }
}
