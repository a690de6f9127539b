/*
 * Mutable record carrying a document's id, name, URL and source type.
 */
namespace Com.Brimedor.Domains.DTOs;
public record DocumentDto
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string Url { get; set; }
    public string SourceType { get; set; }
}
