/*
 * Exposes HTTP endpoints for articles, their contributions, comments, annotations, content reports
 * and themes, each action being a thin pass-through to IArticleService or IAnnotationService.
 * Every action except Delete and GetAllThemes passes the caller identity from this.UserIdentity,
 * plus route, query, form or body values, to one service call. It then returns the result as 200,
 * either bare or in a response wrapper. Failures follow one shape: each action catches Exception,
 * logs its message and returns 400 with that message as the body. Six actions first catch
 * UnauthorizedAccessException and answer 401.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using AuthorizeAttribute = Com.Brimedor.Infrastructure.Helpers.AuthorizeAttribute;

namespace Com.Brimedor.Controllers
{
    /// <summary>
    /// [controller] expands to the class name without its Controller suffix, so relative templates
    /// below sit under /Articles, while templates starting with a slash, such as /contribution and
    /// /Themes, ignore that prefix. [ApiController] returns 400 on model-validation failure before
    /// an action runs, and it infers [FromBody] for complex parameters that carry no source
    /// attribute.
    /// </summary>
    [Route("[controller]")]
    [ApiController]
    public class ArticlesController : BaseController
    {

        /// <summary>
        /// Set once by the constructor and read-only afterwards; these injected services are the
        /// only collaborators the actions use.
        /// </summary>
        private readonly ILogger<ArticlesController> _logger;
        private readonly IArticleService _articleService;
        private readonly IAnnotationService _annotationService;
        private readonly IWebHostEnvironment _env;

        /// <summary>
        /// ASP.NET Core creates controllers per request, so the container supplies these arguments
        /// for each incoming call.
        /// </summary>
        public ArticlesController(ILogger<ArticlesController> logger, IArticleService articleService, IAnnotationService annotationService, IWebHostEnvironment env)
        {
            _logger = logger;
            _articleService = articleService;
            _annotationService = annotationService;
            _env = env;
        }

        /// <summary>
        /// AllowAnonymous lets this run without an authenticated caller; the service still receives
        /// whatever this.UserIdentity holds, and its result is the 200 body with no wrapper.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("{id}", Name = "GetArticle")]
        [ProducesResponseType(typeof(ArticleDto), 200)]
        public async Task<IActionResult> Get(long id)
        {
            // Every exception from the service lands in the catch below, so any failure the
            // service signals by throwing, including a missing article, reaches the client as 400
            // with the exception text, never as 404 or 500.
            try
            {
                return Ok(await _articleService.Get(this.UserIdentity, id));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// The created article comes back as a plain 200 with the service value, not a 201 with a
        /// location header.
        /// </summary>
        [HttpPost, Authorize]
        [ProducesResponseType(typeof(ArticleDto), 200)]
        public async Task<IActionResult> Create([FromBody] CreateArticleRequest request)
        {
            try
            {
                return Ok(await _articleService.Create(this.UserIdentity, request));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        [HttpPut("upload/{id}")]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> Upload(long id, [FromForm] UploadArticleFilesRequest request)
        {
            try
            {
                // The form-bound request is converted by ArticleAssembler before the service sees
                // it; a failure during conversion is inside the try and so also becomes a 400.
                var uploadFile = ArticleAssembler.ToUploadFilesRequest(request);

                return Ok(await _articleService.Upload(this.UserIdentity, id, uploadFile));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Unlike Upload, the form request goes to the service as it was bound, with no assembler
        /// step.
        /// </summary>
        [HttpPut("upload_by_part/{id}")]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> UploadByPart(long id, [FromForm] UploadArticleFilesByPartRequest request)
        {
            try
            {
                return Ok(await _articleService.UploadByPart(this.UserIdentity, id, request));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Bound from form fields like the two upload actions, but registered as a POST while they
        /// are PUTs.
        /// </summary>
        [HttpPost("concat_file/{id}")]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> ConcatFile(long id, [FromForm] ConcatFileRequest request)
        {
            try
            {
                return Ok(await _articleService.ConcatFile(this.UserIdentity, id, request));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// A service UnauthorizedAccessException becomes 401 with the fixed body UNAUTHORIZED. Its
        /// catch has to sit before catch (Exception), since C# rejects a specific catch placed
        /// after one that already takes every exception.
        /// </summary>
        [HttpPut("{id}", Name = "UpdateArticle"), Authorize]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> Update(long id, [FromBody] UpdateArticleRequest request)
        {
            try
            {
                var updated = await _articleService.Update(this.UserIdentity, id, request);
                // The boolean is wrapped in ResultResponse, whereas Get and Create return the
                // service value bare.
                return Ok(new ResultResponse<bool>(updated));
            }
            catch (UnauthorizedAccessException)
            {
                return Unauthorized("UNAUTHORIZED");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        [AllowAnonymous]
        [HttpGet(Name = "GetAllArticle")]
        [ProducesResponseType(typeof(PaginationResult<ArticleLightDto>), 200)]
        public async Task<IActionResult> GetAll([FromQuery] ListArticleRequest request)
        {
            try
            {
                var articles = await _articleService.GetAll(this.UserIdentity, request);
                // Only an explicit false for Pagination returns the bare Rows list; null or true
                // return the whole pagination result, so ?Pagination=false yields just the rows
                // and omitting it keeps the paging data. The null test must run first because
                // casting a null value to bool would throw.
                if (request.Pagination != null && !(bool)request.Pagination)
                    return Ok(articles.Rows);

                return Ok(articles);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        [HttpDelete("{id}"), Authorize]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> Delete(long id)
        {
            try
            {
                // Only the id reaches the service here, with no caller identity, and the boolean
                // result is wrapped in DeleteResponse.
                var deleted = await _articleService.Delete(id);
                return Ok(new DeleteResponse<bool>(deleted));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// The leading slash roots this at /contribution/{id} rather than under /Articles; the
        /// service value is wrapped in DataResponse.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("/contribution/{id}", Name = "GetContribution")]
        [ProducesResponseType(typeof(ContributorDto), 200)]
        public async Task<IActionResult> GetContribution(long id)
        {
            try
            {
                var done = await _articleService.GetContribution(this.UserIdentity, id);
                return Ok(new DataResponse<ContributorDto>(done));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Also rooted at /contribution. Unlike GetAll there is no Pagination switch, so the
        /// service result is sent exactly as returned.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("/contribution", Name = "GetAllContribution")]
        [ProducesResponseType(typeof(PaginationResult<ContributorLightDto>), 200)]
        public async Task<IActionResult> GetAllContribution([FromQuery] ListContributionRequest request)
        {
            try
            {
                var contributors = await _articleService.GetAllContribution(this.UserIdentity, request);
                return Ok(contributors);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// The request body and article id go to SendRequestContribution, and the boolean it
        /// returns is wrapped in DataResponse.
        /// </summary>
        [HttpPost("{id}/contribute"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> Contribute(long id, [FromBody] ContributionRequest request)
        {
            try
            {
                var done = await _articleService.SendRequestContribution(this.UserIdentity, id, request);
                return Ok(new DataResponse<Boolean>(done));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Rooted at /contribution like the reads above. On UnauthorizedAccessException the 401
        /// body is the exception's own message, unlike Update and UpdateStatus, which send fixed
        /// text.
        /// </summary>
        [HttpPut("/contribution/{id}/update-status"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> UpdateContributionStatus(long id, [FromBody] UpdateStatusRequest request)
        {
            try
            {
                var done = await _articleService.UpdateContributionStatus(this.UserIdentity, id, request);
                return Ok(new DataResponse<Boolean>(done));
            }
            catch (UnauthorizedAccessException e)
            {
                return Unauthorized(e.Message);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// The /support route maps to the service's FinanceArticle method; the action and service
        /// names differ, but the call is direct.
        /// </summary>
        [HttpPost("{id}/support"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> Support(long id, [FromBody] FinanceRequest request)
        {
            try
            {
                var done = await _articleService.FinanceArticle(this.UserIdentity, id, request);
                return Ok(new DataResponse<Boolean>(done));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// No body is read: only the article id and caller reach ToggleFollow, and its boolean is
        /// wrapped in DataResponse.
        /// </summary>
        [HttpPost("{id}/toggle-follow"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> ToggleFollow(long id)
        {
            try
            {
                var done = await _articleService.ToggleFollow(this.UserIdentity, id);
                return Ok(new DataResponse<Boolean>(done));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        [HttpPost("{id}/voter"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> VoterProjet(long id, [FromBody] VoteRequest request)
        {
            try
            {
                // Only the Aproved and Comment members of the body are forwarded, as separate
                // arguments; Aproved is the request property's own spelling.
                var added = await _articleService.VoteProject(this.UserIdentity, id, request.Aproved, request.Comment);
                return Ok(new AddedResponse<Boolean>(added));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        [HttpPut("{id}/update-status"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> UpdateStatus(long id, [FromBody] UpdateStatusRequest request)
        {
            try
            {
                var updated = await _articleService.UpdateStatus(this.UserIdentity, id, request);
                return Ok(new ResultResponse<bool>(updated));
            }
            catch (UnauthorizedAccessException)
            {
                // The 401 text embeds the requested status, so a Status that formats as X yields
                // STATUS_X_UNAUTHORIZED; request is still usable in the catch because it is a
                // method parameter.
                return Unauthorized($"STATUS_{request.Status}_UNAUTHORIZED");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        #region Comment

        /// <summary>
        /// The body goes to the article service's Comment method with the article id, and the
        /// result is wrapped in AddedResponse.
        /// </summary>
        [HttpPost("{id}/comment"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> Comment(long id, [FromBody] CommentRequest request)
        {
            try
            {
                var added = await _articleService.Comment(this.UserIdentity, id, request);
                return Ok(new AddedResponse<bool>(added));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Anonymous read; the comment list from the service is returned bare, with no pagination
        /// wrapper or switch.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("{id}/comment", Name = "GetAllComment")]
        [ProducesResponseType(typeof(List<CommentDto>), 200)]
        public async Task<IActionResult> GetAllComment(long id)
        {
            try
            {
                var comments = await _articleService.GetAllComment(this.UserIdentity, id);
                return Ok(comments);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// The route id is handed straight to LikeOrDislikeCommentaire together with IsLike from
        /// the body; the same LikerRequest shape serves annotation items further down.
        /// </summary>
        [HttpPost("{id}/like-dislike-comment"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> LikeOrDislikeComment(long id, [FromBody] LikerRequest request)
        {
            try
            {
                var added = await _articleService.LikeOrDislikeCommentaire(this.UserIdentity, id, request.IsLike);
                return Ok(new AddedResponse<bool>(added));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Only idComment is bound for the service call. A service UnauthorizedAccessException
        /// yields Unauthorized() with no body, unlike the 401s above that carry text.
        /// </summary>
        [HttpDelete("{id}/comment/{idComment}"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> DeleteComment(long idComment)
        {
            try
            {
                var added = await _articleService.DeleteComment(this.UserIdentity, idComment);
                return Ok(new AddedResponse<bool>(added));
            }
            catch (UnauthorizedAccessException)
            {
                return Unauthorized();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        #endregion


        #region Annotation

        /// <summary>
        /// The annotation is fetched through GetById using annotationId, and the DTO is returned
        /// unwrapped.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("{articleId}/annotation/{annotationId}", Name = "GetAnnotation")]
        [ProducesResponseType(typeof(AnnotationDto), 200)]
        public async Task<IActionResult> GetAnnotation(long articleId, long annotationId)
        {
            try
            {
                return Ok(await _annotationService.GetById(this.UserIdentity, annotationId));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        [AllowAnonymous]
        [HttpGet("{articleId}/annotation", Name = "GetAnnotationBy")]
        [ProducesResponseType(typeof(AnnotationDto), 200)]
        public async Task<IActionResult> GetAnnotationBy(long articleId, [FromQuery] string? slug, [FromQuery] string? text)
        {
            try
            {
                // slug takes precedence: when both query values are present, only GetBySlug runs
                // and text is ignored.
                if (slug != null)
                {
                    return Ok(await _annotationService.GetBySlug(this.UserIdentity, articleId, slug));
                }
                else if (text != null)
                {
                    return Ok(await _annotationService.GetByText(this.UserIdentity, articleId, text));
                }

                // With neither query value the action answers 400 with the fixed code
                // SLUG_OR_TEXT_REQUIRED, returned directly and not logged.
                return BadRequest("SLUG_OR_TEXT_REQUIRED");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        [AllowAnonymous]
        [HttpGet("{articleId}/annotation/all", Name = "GetAllAnnotations")]
        [ProducesResponseType(typeof(PaginationResult<AnnotationDto>), 200)]
        public async Task<IActionResult> GetAllAnnotations(long articleId, [FromQuery] ListAnnotationRequest request)
        {
            try
            {
                var annots = await _annotationService.GetAll(this.UserIdentity, articleId, request);

                // Same rule as GetAll: only Pagination explicitly false returns the bare Rows;
                // reading .Value cannot throw because the null test is evaluated first.
                if (request.Pagination != null && !request.Pagination.Value)
                    return Ok(annots.Rows);

                return Ok(annots);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Marked AllowAnonymous like the reads; the value from CreateOrAddItem is returned as the
        /// body with no wrapper.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("{articleId}/annotation", Name = "CreateAnnotation")]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> CreateAnnotation(long articleId, [FromBody] CreateAnnotationRequest request)
        {
            try
            {
                return Ok(await _annotationService.CreateOrAddItem(this.UserIdentity, articleId, request));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Only annotationItemId reaches UpdateItem. There is no separate
        /// UnauthorizedAccessException catch here, so such a failure ends up as 400 rather than the
        /// 401 the status action below returns.
        /// </summary>
        [HttpPut("{articleId}/annotation/{annotationItemId}", Name = "UpdateAnnotation"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> UpdateAnnotation(long annotationItemId, [FromBody] UpdateAnnotationItemRequest request)
        {
            try
            {
                var updated = await _annotationService.UpdateItem(this.UserIdentity, annotationItemId, request);
                return Ok(new ResultResponse<bool>(updated));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// A service UnauthorizedAccessException gives 401 with the fixed body UNAUTHORIZED; other
        /// failures give 400.
        /// </summary>
        [HttpPut("{articleId}/annotation/{annotationItemId}/update-status"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> UpdateStatusAnnotation(long annotationItemId, [FromBody] UpdateAnnotationItemStatusRequest request)
        {
            try
            {
                var updated = await _annotationService.UpdateItemStatus(this.UserIdentity, annotationItemId, request);
                return Ok(new ResultResponse<bool>(updated));
            }
            catch (UnauthorizedAccessException)
            {
                return Unauthorized("UNAUTHORIZED");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// This removes by annotationId, while the next action removes one item; the /item/ segment
        /// in its template keeps the two DELETE routes from matching the same URL shape.
        /// </summary>
        [HttpDelete("{articleId}/annotation/{annotationId}", Name = "DeleteAnnotation"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> DeleteAnnotation(long annotationId)
        {
            try
            {
                var deleted = await _annotationService.Delete(this.UserIdentity, annotationId);
                return Ok(new DeleteResponse<bool>(deleted));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// The item id goes to DeleteItem and the boolean is wrapped in DeleteResponse, like the
        /// annotation delete above.
        /// </summary>
        [HttpDelete("{articleId}/annotation/item/{annotationItemId}", Name = "DeleteAnnotationItem"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> DeleteAnnotationItem(long annotationItemId)
        {
            try
            {
                var deleted = await _annotationService.DeleteItem(this.UserIdentity, annotationItemId);
                return Ok(new DeleteResponse<bool>(deleted));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors LikeOrDislikeComment, with the same LikerRequest body, but the call goes to the
        /// annotation service with the route id.
        /// </summary>
        [HttpPost("{id}/like-dislike-annotationitem"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> LikeOrDislikeAnnotationItem(long id, [FromBody] LikerRequest request)
        {
            try
            {
                var added = await _annotationService.LikeOrDislikeAnnotationItem(this.UserIdentity, id, request.IsLike);
                return Ok(new AddedResponse<bool>(added));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// request has no [FromBody], but [ApiController] infers the body as its source because it
        /// is a complex type.
        /// </summary>
        [HttpPost("{id}/annotation/{idAnnotationItem}/signal"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> SignalAnnotation(long idAnnotationItem, CreateSignalementRequest request)
        {
            try
            {
                // Both signal actions call SignalCommentOrAnnotation; the final flag is false here
                // and true in SignalComment, and it is the only argument that tells the two cases
                // apart.
                var done = await _articleService.SignalCommentOrAnnotation(this.UserIdentity, idAnnotationItem, request, false);
                return Ok(new DataResponse<Boolean>(done));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        [HttpPost("{id}/comment/{idComment}/signal"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> SignalComment(long idComment, CreateSignalementRequest request)
        {
            try
            {
                // Same call as SignalAnnotation with the flag set to true and idComment as the
                // target id.
                var done = await _articleService.SignalCommentOrAnnotation(this.UserIdentity, idComment, request, true);
                return Ok(new DataResponse<Boolean>(done));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Approve and Reject share ApproveOrRejectSignalement; true here selects approval, and the
        /// result is wrapped in DataResponse.
        /// </summary>
        [HttpPut("signal/{idSignal}/approve"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> ApproveSignalement(long idSignal)
        {
            try
            {
                var done = await _articleService.ApproveOrRejectSignalement(this.UserIdentity, idSignal, true);
                return Ok(new DataResponse<Boolean>(done));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// A service UnauthorizedAccessException yields a bodyless 401; the deleted flag is wrapped
        /// in DeleteResponse.
        /// </summary>
        [HttpDelete("signal/{idSignal}"), Authorize]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> DeleteSignal(long idSignal)
        {
            try
            {
                var deleted = await _articleService.DeleteSignal(this.UserIdentity, idSignal);
                return Ok(new DeleteResponse<bool>(deleted));
            }
            catch (UnauthorizedAccessException)
            {
                return Unauthorized();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Same service method as ApproveSignalement with the flag false, on a separate PUT
        /// template ending in reject.
        /// </summary>
        [HttpPut("signal/{idSignal}/reject")]
        [ProducesResponseType(typeof(Boolean), 200)]
        public async Task<IActionResult> RejectSignalement(long idSignal)
        {
            try
            {
                var done = await _articleService.ApproveOrRejectSignalement(this.UserIdentity, idSignal, false);
                return Ok(new DataResponse<Boolean>(done));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Rooted at /Themes outside /Articles, and the only action that passes nothing at all to
        /// its service call.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("/Themes", Name = "GetAllThemes")]
        [ProducesResponseType(typeof(List<ThemeDto>), 200)]
        public async Task<IActionResult> GetAllThemes()
        {
            try
            {
                var themes = await _articleService.GetAllThemes();
                return Ok(themes);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return BadRequest(ex.Message);
            }
        }
        #endregion
    }
}
