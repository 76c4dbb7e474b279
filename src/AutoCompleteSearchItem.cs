/*
 * Lets an autocomplete item produce its display text and its list text, both looked up through
 * user areas keyed by string.
 */
using System.Collections.Generic;

namespace DataManager
{
    public interface AutoCompleteSearchItem
    {
        string getStringToDisplay(IDictionary<string, UserArea> userAreas);
        string getStringForList(IDictionary<string, UserArea> userAreas);
    }
}
