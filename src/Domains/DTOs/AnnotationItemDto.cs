/*
 * Record for one annotation item: its content and status, like and dislike counts, its user,
 * sources and signalements, plus the DateActionDto fields.
 */
using Com.Brimedor.Domains.DTOs;
using System.Collections.Generic;

namespace Com.Brimedor.Domains.Dtos;

public record AnnotationItemDto
   : DateActionDto
{
    public long Id { get; init; }

    public string Content { get; init; }

    public string Status { get; init; }

    public int NbLike { get; init; }

    public int NbDislike { get; init; }

    /// <summary>
    /// Unlike most members, this can be changed after construction.
    /// </summary>
    public bool? IsLikedOrDisliked { get; set; }

    public UserLightDto User { get; init; }

    public List<DocumentDto> Sources { get; set; }

    public List<SignalementDto> Signalements { get; init; }

    /// <summary>
    /// Both lists start empty unless an object initializer replaces them.
    /// </summary>
    public AnnotationItemDto()
    {
        Sources = [];
        Signalements = [];
    }
}
