/*
 * Provides two attributes that inspect state at run time. The first is a model-validation rule,
 * working through reflection on the model instance, that requires exactly one of several named
 * properties to hold a value. The second is an MVC authorization filter that reads the current
 * user's claims and admits a request only when the numeric role claim belongs to an allowed set.
 */
using Com.Brimedor.Domains.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;
using System.Reflection;



namespace Com.Brimedor.Infrastructure.Helpers
{
    public class ExclusivePropertyAttribute : ValidationAttribute
    {
        private readonly string[] _propertiesToCheck;

        public ExclusivePropertyAttribute(params string[] propertiesToCheck)
        {
            _propertiesToCheck = propertiesToCheck;
        }

        /// <summary>
        /// The value argument is ignored: each property is read by name from the whole object being
        /// validated, and names that don't exist on its type are skipped. A property counts as
        /// filled when it is non-null and its ToString is not blank. For example, with A = "x" and
        /// B = " ", the count is 1 and validation succeeds.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var instance = validationContext.ObjectInstance;

            int filledPropertiesCount = 0;
            foreach (var propertyName in _propertiesToCheck)
            {
                var property = instance.GetType().GetProperty(propertyName);
                if (property != null)
                {
                    var propertyValue = property.GetValue(instance);
                    if (propertyValue != null && !string.IsNullOrWhiteSpace(propertyValue.ToString()))
                    {
                        filledPropertiesCount++;
                    }
                }
            }

            if (filledPropertiesCount == 0)
            {
                return new ValidationResult($"Au moins une des propriétés {string.Join(", ", _propertiesToCheck)} est obligatoire.");
            }
            else if (filledPropertiesCount > 1)
            {
                return new ValidationResult($"Spécifiez exactement une des propriétés {string.Join(", ", _propertiesToCheck)}.");
            }

            return ValidationResult.Success;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAttribute : Attribute, IAuthorizationFilter
    {
        private readonly IList<Role> _roles;

        public AuthorizeAttribute(params Role[] roles)
        {
            // An empty role list means any caller with at least one claim is allowed.
            _roles = roles ?? new Role[] { };
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            try
            {
                ClaimsPrincipal? usr_context = context.HttpContext?.User;
                // Check if the class or method has the [AllowAnonymous] attribute
                var allowAnonymous = context.ActionDescriptor.EndpointMetadata
                         .OfType<AllowAnonymousAttribute>()
                         .Any();

                if (allowAnonymous) return;

                // When roles are required, the role claim must be a single numeric string, which
                // is cast to Role. Two role claims make SingleOrDefault throw, and a missing or
                // non-numeric claim makes long.Parse throw; both reach the catch below and give
                // 400 rather than 401.
                if (usr_context == null || !usr_context.Claims.Any() || (_roles.Any() && !_roles.Contains((Role)long.Parse(
                 usr_context.Claims
                     .Where(c => c.Type == ClaimTypes.Role)
                     .Select(c => c.Value)
                     .SingleOrDefault()))))
                {
                    context.Result = new JsonResult(new { message = "UNAUTHORIZED" })
                    { StatusCode = StatusCodes.Status401Unauthorized };

                }
            }
            catch (Exception)
            {

                context.Result = new JsonResult(new { message = "ERROR_PRIVILEGE" })
                { StatusCode = StatusCodes.Status400BadRequest };
            }


        }
    }

}
