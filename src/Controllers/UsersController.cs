/*
 * Handles sign-in, sign-up, password set and reset, one-time-code login, profile reads and edits,
 * and listing, counting and deleting users, passing each call to the user service. Identity for
 * protected actions comes from the base controller's claim helpers, and some actions add role
 * limits through Authorize arguments or an in-code check. Sign-in, sign-up, password, count and
 * self-delete failures answer 401. The remaining actions answer 400, apart from OtpLogin's 401 for
 * UnauthorizedAccessException.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Com.Brimedor.Controllers
{
    [Route("[controller]")]
    [ApiController]
    public class UsersController : BaseController
    {
        private readonly AppSettings _appSettings;
        private readonly ILogger<UsersController> _logger;
        private readonly IUserService _userService;

        public UsersController(
            ILogger<UsersController> logger,
            IUserService userService,
            IOptions<AppSettings> appSettings
            )
        {
            _logger = logger;
            _userService = userService;
            _appSettings = appSettings.Value;
        }

        [HttpPost("oauth/sign-in")]
        [ProducesResponseType(typeof(UserConnected), 200)]
        public async Task<IActionResult> SignIn([FromBody] EncryptedData request)
        {
            try
            {
                var user = await _userService.GetOrCreateUserByAddress(request);

                return Ok(user);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return Unauthorized(ex.Message);
            }
        }

        [HttpPost("oauth/sign-in2")]
        [ProducesResponseType(typeof(UserConnected), 200)]
        public async Task<IActionResult> SignInByLogin([FromBody] LoginRequest request)
        {
            try
            {
                var user = await _userService.LoginByMailAndPassword(request);

                return Ok(user);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return Unauthorized(ex.Message);
            }
        }

        [Authorize()]
        [HttpGet("current")]
        [ProducesResponseType(typeof(UserDto), 200)]
        public async Task<IActionResult> GetCurrentUser()
        {
            try
            {
                // The id comes from the "address" claim. The ! only silences the nullable warning,
                // so a principal without that claim passes null to the service.
                var user = await _userService.GetUserById(UserIdentity.UserId!);

                return Ok(user);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        [Authorize()]
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(UserDto), 200)]
        public async Task<IActionResult> GetUserByAddress(string id)
        {
            try
            {
                var user = await _userService.GetUserById(id);

                return Ok(user);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        [Authorize()]
        [HttpPut]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> UpdateProfile([FromBody] UpdateUserRequest request)
        {
            try
            {
                // The target is the caller's own id from the "address" claim. The overload below,
                // marked Authorize(Role.SUPERADMIN), takes the target from the route instead, and
                // both also hand over the caller's identity.
                var updated = await _userService.UpdateUser(UserIdentity, UserId, request);

                return Ok(new { updated = updated });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }


        [Authorize(Role.SUPERADMIN)]
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> UpdateUser(string id, [FromBody] UpdateUserRequest request)
        {
            try
            {
                var updated = await _userService.UpdateUser(UserIdentity, id, request);

                return Ok(new { updated = updated });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        [HttpGet]
        [ProducesResponseType(typeof(PaginationResult<UserDto>), 200)]
        public async Task<IActionResult> GetAll([FromQuery] ListUserRequest request)
        {
            try
            {
                var users = await _userService.GetAll(request);

                // As in the notification list, only an explicit Pagination=false returns just the
                // rows. A null or true value returns the full PaginationResult.
                if (request.Pagination.HasValue && !request.Pagination.Value)
                {
                    return Ok(users.Rows);
                }
                else
                {
                    return Ok(users);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// The literal "me" route of DeleteMyAccount takes precedence over this {id} template in
        /// ASP.NET Core routing, so DELETE Users/me never lands here.
        /// </summary>
        [Authorize(Role.SUPERADMIN)]
        [HttpDelete("{id}")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> DeleteUser(string id)
        {
            try
            {
                var deleted = await _userService.DeleteUser(id);

                return Ok(new { deleted = deleted });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        [HttpPost("oauth/sign-up")]
        [ProducesResponseType(typeof(UserConnected), 200)]
        public async Task<IActionResult> SignUp([FromBody] string mail)
        {
            try
            {
                var user = await _userService.CreateUserByMail(mail);

                return Ok(user);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return Unauthorized(ex.Message);
            }
        }

        [HttpPost("oauth/set_password")]
        [ProducesResponseType(typeof(UserConnected), 200)]
        public async Task<IActionResult> SetPassword([FromBody] SetPasswordRequest request)
        {
            try
            {
                var user = await _userService.SetPassword(request);

                return Ok(user);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return Unauthorized(ex.Message);
            }
        }

        [HttpPost("otp-login")]
        public async Task<IActionResult> OtpLogin([FromBody] MpcOtpRequest request)
        {
            try
            {
                // UnauthorizedAccessException is caught first and answered with 401 without
                // logging. The general catch must come after it, because the compiler rejects a
                // specific catch placed behind a catch of Exception.
                var requests = await _userService.GetOtpByMailAsync(request);

                return Ok(requests);
            }
            catch (UnauthorizedAccessException ex)
            {
                return Unauthorized(ex.Message);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        [HttpPost("check-otp")]
        public async Task<IActionResult> CheckOtp([FromBody] MpcOtpChecking request)
        {
            try
            {
                // Unlike OtpLogin, every failure here becomes a logged 400, including
                // UnauthorizedAccessException.
                var requests = await _userService.CheckOtp(request);

                return Ok(requests);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// This overload shares the name UpdateUser with the profile edit above and is told apart
        /// by the /step/{step} route. For example, PUT Users/u1/step/2 sets step 2 for "u1".
        /// </summary>
        [Authorize()]
        [HttpPut("{id}/step/{step}")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> UpdateUser(string id, int step)
        {
            try
            {
                // Callers may change only their own step unless their role parses to SUPERADMIN.
                // With an address claim of "u1", id "u1" passes, while id "u2" gets 401
                // "NOT_AUTHORIZED". string.Equals is ordinal and case-sensitive, so "U1" would not
                // match. A missing address claim makes the comparison false.
                if (!id.Equals(UserId) && UserIdentity.Role != Role.SUPERADMIN) return Unauthorized("NOT_AUTHORIZED");
                var updated = await _userService.UpdateUserStep(id, step);

                return Ok(new { updated = updated });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        [HttpPut("{id}/toggle-voting")]
        [Authorize(Role.SCIENTIFICCOMMITTEE, Role.SUPERADMIN)]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> ToggleVoting(string id)
        {
            try
            {
                // The service result is returned under the name active, for example { active: true
                // }.
                var active = await _userService.ToggleVoting(id);

                return Ok(new { active = active });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// This route and the PUT below share oauth/reset_password and are separated only by HTTP
        /// verb. POST starts a reset using the email alone, and PUT completes it.
        /// </summary>
        [HttpPost("oauth/reset_password")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> RequestForResetPassword([FromBody] RequestForResetPasswordRequest request)
        {
            try
            {
                // Only the Email field of the body is used, and the service result is sent back as
                // the body.
                var user = await _userService.RequestForResetPassword(request.Email);

                return Ok(user);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return Unauthorized(ex.Message);
            }
        }

        [HttpPut("oauth/reset_password")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> ResetPassword([FromBody] SetPasswordRequest request)
        {
            try
            {
                // Takes the same SetPasswordRequest body as SetPassword but goes through the
                // service's ResetPassword path.
                var user = await _userService.ResetPassword(request);

                return Ok(user);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return Unauthorized(ex.Message);
            }
        }

        [HttpGet("count")]
        [ProducesResponseType(typeof(int), 200)]
        public async Task<IActionResult> CountUsers([FromQuery] CountRequest request)
        {
            try
            {
                // The count is wrapped as { count }, and failures answer 401 rather than 400.
                var count = await _userService.CountUsers(request);

                return Ok(new { count });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return Unauthorized(ex.Message);
            }
        }

        [HttpDelete("me")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> DeleteMyAccount()
        {
            try
            {
                // The account to delete is taken from the caller's claims through UserIdentity,
                // never from the URL. A deletion is therefore always of the requester's own
                // record.
                var deleted = await _userService.DeleteMyAccount(UserIdentity);

                return Ok(new { deleted = deleted });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return Unauthorized(ex.Message);
            }
        }
    }
}
