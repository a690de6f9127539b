/*
 * Maps document and report entities to response DTOs, either one at a time or lazily over a
 * sequence. A null entity maps to null rather than throwing.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models.Response;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    public static class CommonAssembler
    {
        public static DocumentDto ToDocumentDto(this Document d)
        {
            // SourceUrl decides both fields. When it is set, it becomes the Url and the type is
            // URL. Otherwise the Url is a download route built from the Id, so Id 42 gives
            // /document/42/download with type FILE.
            return d is null ? null : new DocumentDto
            {
                Id = d.Id,
                Name = d.Name,
                Url = d.SourceUrl != null ? d.SourceUrl : $"/document/{d.Id}/download",
                SourceType = d.SourceUrl != null ? SourceType.URL.ToString() : SourceType.FILE.ToString()
            };
        }

        public static IEnumerable<DocumentDto> ToDocumentDto(this IEnumerable<Document> j) => j.Select(a => a.ToDocumentDto());

        public static SignalementDto ToSignalementDto(this Signalement s)
        {
            return s is null ? null : new SignalementDto
            {
                Id = s.Id,
                RaisonSignalement = s.RaisonSignalement.ToString(),
                AutreRaison = s.AutreRaison,
                Statut = s.Statut.ToString()
            };
        }

        public static IEnumerable<SignalementDto> ToSignalementDto(this IEnumerable<Signalement> j) => j.Select(a => a.ToSignalementDto());
    }
}
