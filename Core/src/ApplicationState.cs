namespace Core
{
    #region

    using System.Windows.Controls;

    #endregion

    /// <summary>
    /// Holds the grid's sort column, direction, search flag and scan count between refreshes.
    /// </summary>
    public class ApplicationState
    {
        /// <summary>
        /// Gets or sets the name of the current sort column.
        /// </summary>
        /// <value>The name of the current sort column.</value>
        public string CurrentSortColumn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [sort ascending].
        /// </summary>
        /// <value><c>true</c> if [sort ascending]; otherwise, <c>false</c>.</value>
        public bool SortAscending { get; set; }

        /// <summary>
        /// Gets or sets the sorting column.
        /// </summary>
        /// <value>The sorting column.</value>
        public DataGridColumn SortingColumn { get; set; }

        public int numberScanned { get; set; }
        public bool Searching { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationState"/> class.
        /// </summary>
        public ApplicationState()
        {
            // Starts with no column chosen and ascending order.
            CurrentSortColumn = string.Empty;
            SortAscending = true;
        }
    }
}
