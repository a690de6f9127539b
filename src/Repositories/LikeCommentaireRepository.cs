/*
 * Provides the base repository for LikeCommentaire entities, with no queries of its own.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
	public class LikeCommentaireRepository : RepositoryBase<LikeCommentaire>
	{
		public LikeCommentaireRepository(BrimedorContext context) : base(context)
		{ }
    }
}
