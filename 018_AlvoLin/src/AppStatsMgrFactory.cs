/*
 * Lets COM clients, through IAppStatsMgrFactory alone, create an AppStatisticManager bound to a
 * given working folder.
 */
using System;
using System.Runtime.InteropServices;

namespace AlvoLin {
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("665BBE3A-65C1-4D8B-8D44-1FC2B60454E0")]
    public class AppStatsMgrFactory : IAppStatsMgrFactory {
        public IAppStatisticManager Create(string workingFolder) {
            // Each call builds a new manager, and nothing is cached between calls.
            return new AppStatisticManager(workingFolder);
        }
    }
}
