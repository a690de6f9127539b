/*
 * Gives scheduled mails the generic RepositoryBase operations over the context passed in.
 */
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
    public class ScheduledMailRepository : RepositoryBase<ScheduledMail>
    {
        #region Constructors
        public ScheduledMailRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion
    }
}
