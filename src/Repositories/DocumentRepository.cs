/*
 * Adds no queries of its own to the base repository for documents.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
	public class DocumentRepository : RepositoryBase<Document>
	{
		public DocumentRepository(BrimedorContext context) : base(context)
		{ }
    }
}
