/*
 * Handles small shared tasks over the unit of work and the web root. It adds a resource label and
 * returns the refreshed label list, loads a stored document's bytes with its content type and
 * name, and saves a base64 upload under the web root with a fresh GUID file name. The one write,
 * in AddResource, is committed with Complete() before the list is read again, so the new label
 * shows up in the result.
 */
using Microsoft.AspNetCore.Http;
using System.Net.Mail;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Repositories;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Domains.DTOs;

namespace Com.Brimedor.Services.Impls
{
    public class CommonService : ICommonService
    {
        private readonly UnitOfWork _uow;
        private readonly IWebHostEnvironment _env;

        public CommonService(
            UnitOfWork uow,
            IWebHostEnvironment env)
        {
            _uow = uow;
            _env = env;
        }

        public async Task<IEnumerable<string>> AddResource(string newResource)
        {
            try
            {
                await _uow.ResourceRepository.InsertAsync(new Domains.Entities.Resource() { Label = newResource });
                _uow.Complete();
            }
            catch (Exception)
            {
                throw;
            }

            // Reads every label after the commit, so the returned list includes the label just
            // inserted.
            return await GetResources();
        }

        public async Task<FileDto> GetDocumentPath(long documentId)
        {
            var doc = await _uow.DocumentRepository.FindByConditionAsync(d => d.Id == documentId);

            // When no record matches, the caller gets a FileNotFoundException carrying the code
            // DOCUMENT_NOT_FOUND. A record whose file is gone from disk instead fails inside
            // File.ReadAllBytes.
            if (doc is null) throw new FileNotFoundException("DOCUMENT_NOT_FOUND");

            // The whole file is loaded into memory, and FileManager works out the content type
            // from the stored path.
            return new FileDto()
            {
                FileBytes = File.ReadAllBytes(doc.Path),
                ContentType = FileManager.GetContentType(doc.Path),
                Name = doc.Name
            };
        }

        public async Task<IEnumerable<string>> GetResources()
        {
            var resources = await _uow.ResourceRepository.GetAllResource();

            return resources.Select(x => x.Label);
        }

        public async Task<FileDtoOut> UploadFileAsync(UploadRequest request)
        {
            var file = FileManager.Serialize(request.FileBase64);

            // A null from FileManager.Serialize stops the upload before anything is written.
            if (file == null) throw new Exception("UPLOAD_FAILED");

            // For extension png this gives a name such as <guid>.png, and the GUID keeps uploaded
            // names from colliding.
            var filename = Guid.NewGuid() + "." + file.Extension;

            await FileManager.Upload(file.Base64, _env.WebRootPath, filename);

            // The URL is relative to the web root the file was written into, for example
            // /<guid>.png.
            return new FileDtoOut() { Url = "/" + filename, Name = request.Name, MimeType = file.MimeType };
        }
    }
}
