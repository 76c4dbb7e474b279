/*
 * Pairs a user area name with a GroupName. Both stay null until their setters run, and each setter
 * replaces the previous value.
 */
namespace DataManager
{
    public class Target
    {
        private string userArea;
        private GroupName group;
    
        public void setGroup (GroupName gr)
        {
            group = gr;
        }
        public GroupName getGroup()
        {
            return group;
        }
        public void setUAName(string uaName)
        {
            userArea = uaName;
        }
        public string getUAName()
        {
            return userArea;
        }
    }
}
