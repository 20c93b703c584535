namespace CyriMex.Runtime.Modules
{
    internal static class PackagePaths
    {
        /// <summary>
        /// Asset root of the package when it is installed through the package manager.
        /// </summary>
        public const string InstalledPackageRoot = "Packages/com.mibefen.cyrimex/";
    }
}
