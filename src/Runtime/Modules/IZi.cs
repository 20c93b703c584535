namespace CyriMex.Runtime.Modules
{
    internal static class IZi
    {
        /// <summary>
        /// Asset root of the package when it is installed through the package manager.
        /// </summary>
        public const string TestFightAfterInstalled = "Packages/com.mibefen.cyrimex/";
    }
}
