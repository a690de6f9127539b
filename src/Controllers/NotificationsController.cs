/*
 * Lists notifications and toggles their read state, handing the service the identity built from
 * the caller's claims with each request. Any exception is logged by message and returned as a 400
 * whose body is that message.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Com.Brimedor.Controllers
{
    [Route("[controller]")]
    [ApiController]
    public class NotificationsController : BaseController
    {
        private readonly ILogger<NotificationsController> _logger;
        private readonly INotificationService _notificationService;

        public NotificationsController(
            ILogger<NotificationsController> logger,
            INotificationService Notificationservice
            )
        {
            _logger = logger;
            _notificationService = Notificationservice;
        }

        [HttpGet]
        [ProducesResponseType(typeof(PaginationResult<NotificationDto>), 200)]
        public async Task<IActionResult> GetAll([FromQuery] ListNotificationRequest request)
        {
            try
            {
                var notifs = await _notificationService.GetAllAsync(UserIdentity, request);

                // Only an explicit Pagination=false sends back the bare Rows list. A missing value
                // or true sends the whole PaginationResult object, so the response shape depends
                // on that query flag.
                if (request.Pagination.HasValue && !request.Pagination.Value)
                {
                    return Ok(notifs.Rows);
                }
                else
                {
                    return Ok(notifs);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// The route resolves under the controller prefix, for example POST
        /// Notifications/42/toggle-read for id 42.
        /// </summary>
        [HttpPost("{id}/toggle-read")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> ToggleRead(long id)
        {
            try
            {
                // The response is { updated: true } whenever the service call returns. A failure
                // shows up only as an exception, which becomes a 400 below.
                var notif = await _notificationService.ToggleRead(UserIdentity, id);
                var updated = true;

                return Ok(new { updated });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }
    }
}
