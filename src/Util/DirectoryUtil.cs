using System;

namespace DORVITRO.Util
{
    public static class DirectoryUtil
    {
        /// <summary>
        /// The program's folder, ending in a separator.
        /// </summary>
        public static string AppDir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
