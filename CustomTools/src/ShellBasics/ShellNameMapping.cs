/*
 * Holds a pair of paths, an original destination and its renamed form, set once by the constructor
 * and exposed read-only.
 */
using System;

namespace ShellBasics
{
    public class ShellNameMapping
    {
        private String destinationPath;
        private String renamedDestinationPath;


        /// <summary>
        /// OldPath becomes DestinationPath and NewPath becomes RenamedDestinationPath.
        /// </summary>
        public ShellNameMapping(String OldPath, String NewPath)
        {
            destinationPath = OldPath;
            renamedDestinationPath = NewPath;
        }

        public String DestinationPath
        {
            get { return destinationPath; }
        }

        public String RenamedDestinationPath
        {
            get { return renamedDestinationPath; }
        }
    }
}
