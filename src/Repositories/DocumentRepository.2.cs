using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
    /// <summary>
    /// Documents have only the generic repository operations.
    /// </summary>
    public class DocumentRepository : RepositoryBase<Document>
    {
        #region Constructors
        public DocumentRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion
    }
}
