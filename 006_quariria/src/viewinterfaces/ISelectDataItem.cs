/*
 * Shows a DataList selector and returns a DataItem, given the previous selection.
 */
using quariria.model;


namespace quariria.viewinterfaces
{
    public interface ISelectDataItem
    {
        DataItem Show(DataList findList, string heading, int columnMode, DataItem oldSelectedItem, string text, string defaultRadioButton);
    }
}
