/*
 * Lists and adds resource labels through ICommonService, the same service interface the document
 * endpoints use. Listing carries no Authorize attribute, while adding does. Both actions turn any
 * exception into a logged 400 carrying the exception message.
 */
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Com.Brimedor.Controllers
{
    [Route("[controller]")]
    [ApiController]
    public class ResourcesController : BaseController
    {
        private readonly ILogger<ResourcesController> _logger;
        private readonly ICommonService _resourceService;

        public ResourcesController(
            ILogger<ResourcesController> logger,
            ICommonService Resourceservice
            )
        {
            _logger = logger;
            _resourceService = Resourceservice;
        }

        /// <summary>
        /// Answers GET Resources, with the route taken from the [controller] token after the
        /// Controller suffix is dropped.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(List<string>), 200)]
        public async Task<IActionResult> GetAll()
        {
            try
            {
                var resources = await _resourceService.GetResources();
                return Ok(resources);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        [Authorize()]
        [HttpPost]
        [ProducesResponseType(typeof(List<string>), 200)]
        public async Task<IActionResult> AddResource([FromBody] ResourceRequest request)
        {
            try
            {
                // Only the Label from the request body reaches the service, and whatever the
                // service returns is sent back unchanged as the body.
                var resources = await _resourceService.AddResource(request.Label);
                return Ok(resources);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }
    }
}
