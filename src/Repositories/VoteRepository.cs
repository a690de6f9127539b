/*
 * Vote repository that only passes its context to the base class for data access.
 */
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories;

public class VoteRepository : RepositoryBase<Domains.Entities.Vote>
{
    public VoteRepository(BrimedorContext context) : base(context)
    {
    }
}
