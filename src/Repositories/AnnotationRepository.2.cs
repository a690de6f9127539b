using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
    /// <summary>
    /// Annotations have only the generic repository operations.
    /// </summary>
    public class AnnotationRepository : RepositoryBase<Annotation>
    {
        #region Constructors
        public AnnotationRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion
    }
}
