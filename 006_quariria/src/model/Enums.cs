/*
 * Defines an active, inactive or both display choice and a sort direction.
 */
namespace quariria.model
{
    public enum ShowMode {Active, Inactive, Both};
    public enum SortDirection { Ascending, Descending };

}
