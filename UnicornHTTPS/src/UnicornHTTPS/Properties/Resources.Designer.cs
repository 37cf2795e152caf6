namespace UnicornHTTPS.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                return resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("UnicornHTTPS.Properties.Resources", typeof(Resources).Assembly));
            }
        }

        /// <summary>
        /// 유니콘 HTTPS
        /// </summary>
        internal static string Title
        {
            get { return ResourceManager.GetString("Title"); }
        }
    }
}
