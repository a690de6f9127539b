/*
 * Gives password reset tokens the generic RepositoryBase operations over the context passed in.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;

namespace Com.Brimedor.Repositories
{
    public class PasswordResetTokenRepository : RepositoryBase<PasswordResetToken>
    {
        #region Constructors
        public PasswordResetTokenRepository(BrimedorContext context) : base(context)
        {
        }
        #endregion
    }
}
