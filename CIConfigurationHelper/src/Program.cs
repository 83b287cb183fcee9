/*
 * Runs one configuration action chosen by a command-line flag and ends the process with exit code
 * 0 on success or 1 on any exception.
 */
using System;
using System.Linq;
namespace CI.ConfigurationHelper {
	public class Program {
		public static void Main(string[] args) {
			try {
				ConfigurationHelper ch = new ConfigurationHelper();

				// Flags are checked in this fixed order, so only the first matching action runs,
				// and with no known flag the program exits 0 without doing anything.
				if(args.Contains("-cisystem")) {
					ch.ConfigureCISystem(args);
				}
				else if(args.Contains("-web")) {
					ch.ConfigureCISystemWeb(args);
				}
				else if(args.Contains("-build")) {
					ch.ConfigureBuildServer(args);
				}
				else if(args.Contains("-db")) {
					ch.ConfigureCreateDatabase(args);
				}
				else if(args.Contains("-iisremove")) {
					ch.RemoveIISVDir();
				}
			}
			catch(Exception ex) {
				Console.WriteLine(ex);
				// Waits for a key press so the error stays visible before exiting.
				Console.ReadKey();
				Environment.Exit(1);
			}
			Environment.Exit(0);
		}
	}
}
