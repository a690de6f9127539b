/*
 * Projects user entities into three response shapes of differing detail: a light form for
 * embedding in other DTOs, a full profile, and the connected-user form. All three handle a set
 * DeletedAt the same way, masking the names while still passing through email, avatar and role.
 * The sequence and page overloads delegate to the single-item mapping through a lazy Select.
 */
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models.Response;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    public static class UserAssembler
    {
        public static UserLightDto ToUserLightDto(this User u)
        {
            // When DeletedAt has a value, Firstname becomes the fixed text "Compte supprimé" and
            // Lastname becomes empty, so a deleted user still renders without the stored name.
            // DeletedAt itself is copied through.
            return u is null ? null : new UserLightDto
            {
                UserId = u.UserId,
                Firstname = u.DeletedAt is null ? u.Firstname : "Compte supprimé",
                Lastname = u.DeletedAt is null ? u.Lastname : "",
                Title = u.Title,
                Email = u.Email,
                Avatar = u.Avatar,
                Role = u.Role.ToString(),
                VoteEnabled = u.VoteEnabled,
                DeletedAt = u.DeletedAt
            };
        }

        public static UserDto ToUserDto(this User u)
        {
            // Role is sent as the enum name. BibliographySources is converted eagerly with ToList,
            // so it must not be null, and the document mapping gives each source either its own
            // URL or a download route.
            return u is null ? null : new UserDto
            {
                UserId = u.UserId,
                Firstname = u.DeletedAt is null ? u.Firstname : "Compte supprimé",
                Lastname = u.DeletedAt is null ? u.Lastname : "",
                Title = u.Title,
                Biography = u.Biography,
                Bibliography = u.Bibliography,
                TrainingSchool = u.TrainingSchool,
                Organisation = u.Organisation,
                VoteEnabled = u.VoteEnabled,
                CreatedAt = u.CreatedAt,
                DeletedAt = u.DeletedAt,
                Avatar = u.Avatar,
                Email = u.Email,
                Role = u.Role.ToString(),
                Step = u.Step,
                BibliographySources = u.BibliographySources.ToDocumentDto().ToList()
            };
        }

        public static UserConnected ToUserConnectedDto(this User u)
        {
            return u is null ? null : new UserConnected
            {
                UserId = u.UserId,
                Firstname = u.DeletedAt is null ? u.Firstname : "Compte supprimé",
                Lastname = u.DeletedAt is null ? u.Lastname : "",
                Avatar = u.Avatar,
                Email = u.Email,
                Role = u.Role.ToString(),
                Step = u.Step,
                VoteEnabled = u.VoteEnabled
            };
        }

        public static IEnumerable<UserDto> ToUserDto(this IEnumerable<User> j) => j.Select(a => a.ToUserDto());
        public static IEnumerable<UserLightDto> ToUserLightDto(this IEnumerable<User> j) => j.Select(a => a.ToUserLightDto());

        /// <summary>
        /// Only Rows is mapped, as a deferred projection. The page counters pass through unchanged.
        /// </summary>
        public static PaginationResult<UserDto> ToUserDto(this PaginationResult<User> j)
        {
            return new()
            {
                CurrentPage = j.CurrentPage,
                Rows = ToUserDto(j.Rows),
                PageCount = j.PageCount,
                PageSize = j.PageSize,
                RowCount = j.RowCount,
                TotalRowCount = j.TotalRowCount
            };
        }
    }
}
