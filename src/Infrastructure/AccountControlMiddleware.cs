/*
 * Rejects authenticated requests whose user can no longer be found, before they reach the rest of
 * the pipeline. The user id is read from the "address" claim and looked up through IUserService. A
 * null result, or an exception whose message is exactly USER_NOT_FOUND, ends the request with
 * status 403 and that text as the body. Anonymous requests, requests without that claim, and found
 * users all pass on to the next delegate.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using Com.Brimedor.Domains.Dtos;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Com.Brimedor.Services.Interfaces;
using Newtonsoft.Json;
using Microsoft.Extensions.Options;
using Com.Brimedor.Infrastructure.Helpers;
using System.ComponentModel.DataAnnotations;


namespace Com.Brimedor.Infrastructure
{
    public class AccountControlMiddleware
    {
        private readonly RequestDelegate _next;
        public AccountControlMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// IUserService arrives as an InvokeAsync parameter rather than through the constructor.
        /// Middleware is built once, while the service is registered as scoped, so it has to be
        /// resolved per request.
        /// </summary>
        public async Task InvokeAsync(HttpContext context, IUserService userService)
        {
            //Check if request is made by a user logged, if so , get user personnel informations in db
            ClaimsPrincipal? usr_context = context?.User;
            if (usr_context != null && usr_context.Identity.IsAuthenticated)
            {

                string? userIdClaim = usr_context.Claims.FirstOrDefault(c => c.Type == "address")?.Value;
                if (userIdClaim != null)
                {
                    // Only exceptions whose message is USER_NOT_FOUND are handled below; any other
                    // failure of the lookup propagates out of this middleware.
                    try
                    {
                        UserDto? user = await userService.GetUserById(userIdClaim);
                        if (user == null)
                        {
                            context.Response.StatusCode = StatusCodes.Status403Forbidden;
                            await context.Response.WriteAsync("USER_NOT_FOUND");
                            return;
                        }
                    }
                    catch (Exception ex) when (ex.Message == "USER_NOT_FOUND")
                    {
                        context.Response.StatusCode = StatusCodes.Status403Forbidden;
                        await context.Response.WriteAsync(ex.Message);
                        return;
                    }
                }

            }
            await _next(context);
        }
    }
}
