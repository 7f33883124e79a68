/*
 * Creates or empties wgtextfile.txt in the user data folder when the first argument is "Up".
 */
using System.IO;

namespace SelmeVik
{
    class Program
    {
        static void Main( string[] args )
        {
            string WGTextFilePath = DalriRenLibrary.Storage.UserDataFolder + @"\wgtextfile.txt";

            if( args.Length != 0 )
            {
                if( args[ 0 ] == "Up" )
                {
                    // CreateText overwrites any existing file, so closing it at once leaves it
                    // zero-length.
                    System.IO.StreamWriter stringwriter = System.IO.File.CreateText( WGTextFilePath );
                    stringwriter.Close();
                }
            }
        }
    }
}
