namespace BelraRo.Core.Enums
{
    /// <summary>
    /// The job sort choice, stored by name.
    /// </summary>
    public enum SortBy
    {
        ById,
        ByName,
        CreatedOn,
        JobNumberLatestFirst
    }
}
