/*
 * Init-only record carrying an annotation, its items and its creator, along with the date fields
 * inherited from DateActionDto.
 */
using System.Collections.Generic;

namespace Com.Brimedor.Domains.Dtos;

public record AnnotationDto
   : DateActionDto
{
    public long Id { get; init; }

    public string AnnotationId { get; init; }

    public string Text { get; init; }

    public bool IsHighlighted { get; init; }

    public List<AnnotationItemDto> AnnotationItems { get; init; }

    public UserLightDto Creator { get; init; }
}
