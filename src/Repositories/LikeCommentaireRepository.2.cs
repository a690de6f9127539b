using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
    /// <summary>
    /// Comment likes have only the generic repository operations.
    /// </summary>
    public class LikeCommentaireRepository : RepositoryBase<LikeCommentaire>
    {
        #region Constructors
        public LikeCommentaireRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion
    }
}
