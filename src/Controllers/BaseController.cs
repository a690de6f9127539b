/*
 * Exposes the caller's identity, read from the authenticated principal's claims, so that derived
 * API controllers can use it. The user id comes from the "address" claim, and the role is offered
 * either as raw text or parsed into the role enum.
 */
using Com.Brimedor.Models;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace Com.Brimedor.Controllers
{
    [ApiController]
    public class BaseController : ControllerBase
    {
        protected string UserId => User.Claims
            .Where(c => c.Type.Equals("address"))
            .Select(c => c.Value)
            .SingleOrDefault();

        protected string UserRole => User.Claims
            .Where(c => c.Type == ClaimTypes.Role)
            .Select(c => c.Value)
            .SingleOrDefault();

        protected Models.UserIdentity UserIdentity
        {
            get
            {
                var b = new Models.UserIdentity()
                {
                    UserId = UserId,
                };

                // A role claim that is missing or not a whole number, such as "admin", leaves Role
                // null, while "3" is cast to the enum value numbered 3.
                if (long.TryParse(User.Claims
                    .Where(c => c.Type == ClaimTypes.Role)
                    .Select(c => c.Value)
                    .SingleOrDefault(), out var lRole)) b.Role = (Domains.Enums.Role)lRole; else b.Role = null;

                return b;
            }
        }
    }
}
