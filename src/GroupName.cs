/*
 * Holds a fixed name and an ordered, growable list of string values. getValue returns the live
 * list, so callers that change it change this object.
 */
using System.Collections.Generic;
namespace DataManager
{
    public class GroupName
    {
        private readonly string groupName;
        private readonly List<string> Values = new List<string>();

        public GroupName(string Name)
        {
            groupName = Name;
        }

        public void addValue(string value)
        {
            Values.Add(value);
        }
        public List<string> getValue()
        {
            return Values;
        }

        public string getName()
        {
            return groupName;
        }
    }
}
