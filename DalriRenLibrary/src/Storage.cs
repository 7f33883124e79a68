using System;

namespace DalriRenLibrary
{
    public static class Storage
    {
        /// <summary>
        /// The user's data folder, built as WelvoFen's field initializer builds it.
        /// </summary>
        public static string UserDataFolder => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\DalriRen";
    }
}
