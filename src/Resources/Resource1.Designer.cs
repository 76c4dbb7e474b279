namespace DataManager.Resources
{
    /// <summary>
    /// The second resource set that ClientConfig.getResource falls back to.
    /// </summary>
    internal class Resource1
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("DataManager.Resources.Resource1", typeof(Resource1).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
