/*
 * Gives users the generic RepositoryBase operations, such as lookups by key or condition, counts
 * and staged inserts, updates and deletes, over the context passed in.
 */
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Entities;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Domains;
using Npgsql;

namespace Com.Brimedor.Repositories
{
    /// <summary>
    /// The user repository's constructor; its queries are in UserRepository.Queries.cs.
    /// </summary>
    public partial class UserRepository : RepositoryBase<User>
    {
        #region Constructors
        /// <summary>
        /// The base constructor resolves the users DbSet from the context once and keeps it for
        /// every later call.
        /// </summary>
        public UserRepository(BrimedorContext context) : base(context)
        {           
        }
        #endregion

        #region Methods
        #endregion
    }
}
