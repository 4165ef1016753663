/*
 * Query lifecycle states, from in progress to completed, numbered from one.
 */
namespace Lannera.Afx.Services.Queries
{
    public enum QueryStatusEnum
    {
        InProgress = 1,
        Resolved = 2,
        Cancelled = 3,
        Completed = 4
    }
}
