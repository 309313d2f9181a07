using System.Linq;
using quariria.model;

namespace quariria.viewinterfaces
{
    /// <summary>
    /// After Show, the Selected methods return the current selection, or the previous one if
    /// cancelled.
    /// </summary>
    public interface ISelectDataItems
    {
        // Selects multiple items from the data list, selectedIDs and selectedNames are the comma separated lists from previous select.
        // Returns True is OK is pressed, false if cancel is pressed.
        bool Show(string heading, string key, DataList dataList, string selectedIDList, string selectedNameList);
        /// <summary>
        /// Items chosen in the last Show call.
        /// </summary>
        DataList SelectedDataItems();
        string SelectedNameList();  // e.g. if you press cancel you won't have a selection - can call this to get the old.
        /// <summary>
        /// Comma separated ids matching SelectedNameList.
        /// </summary>
        string SelectedIDList();
    }
}
