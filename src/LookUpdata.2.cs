/*
 * Gathers lookup data for one user area: its fixed name, an optional GroupName, a constrained
 * flag, and growable lists of strings and Target objects. Getters return the stored references
 * themselves, so changes made through them show up here.
 */
using System.Collections.Generic;
namespace DataManager
{
    public class LookUpdata
    {
        private readonly string user_area;
        private bool constrained;
        /// <summary>
        /// Null until setGroupName runs, so getGroupName may return null.
        /// </summary>
        private GroupName group;
        private readonly List<string> Values = new List<string>();
        private readonly List<Target> targets = new List<Target>();

        public LookUpdata(string user_areaName)
        {
            user_area = user_areaName;
        }

        public void setGroupName (GroupName gr)
        {
            group = gr;
        }
        public GroupName getGroupName()
        {
            return group;
        }
        public void setConstrained(bool constrained)
        {
            this.constrained = constrained;
        }
        public bool getConstrained()
        {
            return constrained;
        }
        public string getUserArea()
        {
            return user_area;
        }
        /// <summary>
        /// Appends to Values; the area name fixed by the constructor stays as it was.
        /// </summary>
        public void addUserArea(string UserAreaName)
        {
            Values.Add(UserAreaName);
        }
        public void addTarget(Target target)
        {
            targets.Add(target);
        }
        public List<Target> getTargets ()
        {
            return targets;
        }

        public List<string> getValues()
        {
            return Values;
        }
    }
}
