/*
 * Gives annotation-item likes a repository over the context and adds nothing beyond the base
 * class.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
	public class LikeAnnotationItemRepository : RepositoryBase<LikeAnnotationItem>
	{
		public LikeAnnotationItemRepository(BrimedorContext context) : base(context)
		{ }
    }
}
