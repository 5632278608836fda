/*
 * Exposes the directory that holds the executing assembly's file.
 */
namespace TalraLix
{
    public class IO
    {
        public static string AppPath => System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

    }
}
