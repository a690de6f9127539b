using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
    /// <summary>
    /// Annotation item likes have only the generic repository operations.
    /// </summary>
    public class LikeAnnotationItemRepository : RepositoryBase<LikeAnnotationItem>
    {
        #region Constructors
        public LikeAnnotationItemRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion
    }
}
