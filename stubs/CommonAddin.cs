// Stand-in for the maker's common add-in library: only AssemblyInfo.GetGitHash, which IoLink calls.
namespace CommonAddin
{
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>Facts about the calling assembly.</summary>
    public static class AssemblyInfo
    {
        /// <summary>Gets the commit that the calling assembly was built from.</summary>
        /// <returns>The commit, or the informational version when it names none.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetGitHash()
        {
            var version = Assembly.GetCallingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? string.Empty;
            return version.Substring(version.IndexOf('+') + 1);
        }
    }
}
