/*
 * Binds the base repository to follower entities without adding queries.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
	public class FollowerRepository : RepositoryBase<Follower>
	{
		public FollowerRepository(BrimedorContext context) : base(context)
		{ }
    }
}
