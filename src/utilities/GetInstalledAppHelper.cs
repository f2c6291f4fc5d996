using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObdaRia.utilities
{
    /// <summary>
    /// The applications of the Start menu, by the names of their shortcuts, to pick a profile's
    /// keyword from.
    /// </summary>
    public class GetInstalledAppHelper
    {
        public class DynamicFollowingApp
        {
            public string Name { get; set; }
        }

        public List<DynamicFollowingApp> DynamicFollowingApps = new List<DynamicFollowingApp>();

        /// <summary>
        /// The *.lnk files of the user's and of all users' Start menus, one per name, sorted.
        /// </summary>
        public void Get()
        {
            var names = new SortedSet<string>(StringComparer.CurrentCultureIgnoreCase);
            var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
            foreach (var folder in new[] { Environment.SpecialFolder.StartMenu, Environment.SpecialFolder.CommonStartMenu })
            {
                string dir = Environment.GetFolderPath(folder);
                if (Directory.Exists(dir))
                {
                    foreach (string file in Directory.EnumerateFiles(dir, "*.lnk", options))
                    {
                        names.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }
            }
            DynamicFollowingApps.Clear();
            DynamicFollowingApps.AddRange(names.Select(name => new DynamicFollowingApp { Name = name }));
        }
    }
}
