/*
 * Serves document download and upload for callers marked with Authorize, passing each request to
 * the common service and turning any exception into a logged 400 that carries the exception
 * message. Both route templates begin with '/', so they sit at the site root instead of under the
 * controller's "Commons" prefix. AutoWrapIgnore keeps AutoWrapper from wrapping these responses,
 * so file bytes and upload results go out unwrapped.
 */
using AutoWrapper.Filters;
using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Com.Brimedor.Controllers
{
    [Route("[controller]")]
    [ApiController]
    public class CommonsController : BaseController
    {
        private readonly ILogger<CommonsController> _logger;
        private readonly ICommonService _commonService;

        public CommonsController(
            ILogger<CommonsController> logger,
            ICommonService commonService
            )
        {
            _logger = logger;
            _commonService = commonService;
        }

        [Authorize()]
        [HttpGet("/document/{id}/download"), AutoWrapIgnore]
        [ProducesResponseType(typeof(System.IO.File), 200)]
        public async Task<IActionResult> DownloadDocument(long id)
        {
            try
            {
                var doc = await _commonService.GetDocumentPath(id);

                // Because a file name is supplied, the response is sent as an attachment to be
                // saved under doc.Name with the stored content type.
                return File(doc.FileBytes, doc.ContentType, doc.Name);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }

        [Authorize()]
        [HttpPost("/document/upload"), AutoWrapIgnore]
        [ProducesResponseType(typeof(FileDtoOut), 200)]
        public async Task<IActionResult> Upload([FromBody] UploadRequest request)
        {
            try
            {
                var res = await _commonService.UploadFileAsync(request);

                return Ok(res);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                return BadRequest(ex.Message);
            }
        }
    }
}
