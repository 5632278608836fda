/*
 * Gives the folder that holds this assembly, the base folder for the Lang translation files.
 */
using System.IO;
using System.Reflection;

namespace Britevex.Languages
{
    public class IO
    {
        public static string AppPath
        {
            get { 
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }
    }
}
