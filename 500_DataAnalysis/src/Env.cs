/*
 * Finds the application's directory and reads text from embedded resources or disk files, giving
 * empty results instead of throwing when reading fails.
 */
using System;

class Env 
{
	public Env() 
	{

	}
	public static string AppPath = System.IO.Path.GetDirectoryName(typeof(Env).Assembly.Location);
	
	internal static SqlScripts Scripts = new SqlScripts();
	internal class SqlScripts 
	{
		/// <summary>
		/// Example: Scripts["a.sql"] reads the manifest resource "DataAnalysis.Scripts.a.sql".
		/// </summary>
		public string this[string filename] => Env.IO.ReadResource("DataAnalysis.Scripts." + filename);
	}

	internal class IO
	{
		internal static string ReadResource(string filename)
		{
			string result = "";

			try
			{
				var assembly = System.Reflection.Assembly.GetExecutingAssembly();
				// A missing resource gives a null stream, so the StreamReader constructor throws
				// and the catch returns "".
				using (var stream = assembly.GetManifestResourceStream(filename))
				{
					using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
						result = reader.ReadToEnd();
				}
			}
			catch(Exception) { }

			return result;
		}

		internal static string[] ReadLines(string filename)
		{
            // A missing file and a read error both give an empty array, the same result as an
            // empty file.
            if (!System.IO.File.Exists(filename))
                return new string[0];

            try
            {
                return System.IO.File.ReadAllLines(filename);
            }
            catch (Exception) { return new string[0]; }
		}
		internal static string ReadText(string filename)
		{
            // Same as ReadLines, with "" in place of the empty array.
            if (!System.IO.File.Exists(filename))
                return "";

            try
            {
                return System.IO.File.ReadAllText(filename);
            }
            catch (Exception) { return ""; }
        }
	}	
}
