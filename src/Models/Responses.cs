/*
 * Wraps API results. PaginationResult carries one page of rows with its counts, and four one-field
 * records each place a value under a property named Result, Data, Deleted or Added.
 */
namespace Com.Brimedor.Models.Response
{
    public class PaginationResult<T>
    {
        public int CurrentPage { get; set; }
        public int PageCount { get; set; }
        public int PageSize { get; set; }
        public int RowCount { get; set; }
        public int TotalRowCount { get; set; }
        public IEnumerable<T> Rows { get; set; } = [];

        public PaginationResult() { }

        /// <summary>
        /// PageCount is worked out from the total and the page size; RowCount is the rows of this page.
        /// </summary>
        public PaginationResult(int minPage, int page, int pageSize, int totalRowCount, IEnumerable<T> rows)
        {
            CurrentPage = Math.Max(page, minPage);
            PageSize = pageSize;
            TotalRowCount = totalRowCount;
            // Ceiling division: 45 rows at 10 per page gives (45 + 9) / 10 = 5 pages, and a page
            // size of 0 or less gives 0 instead of dividing by zero.
            PageCount = pageSize > 0 ? (totalRowCount + pageSize - 1) / pageSize : 0;
            Rows = rows;
            RowCount = rows.Count();
        }
    }

    public record ResultResponse<T>(T Result);

    public record DataResponse<T>(T Data);

    public record DeleteResponse<T>(T Deleted);

    public record AddedResponse<T>(T Added);
}
