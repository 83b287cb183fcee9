/*
 * Console entry point that brings the configured database up to date. If the database exists, its
 * schema is updated in place through UpdateSchema; otherwise it is created from the CIContext
 * model. Each path prints a success message, or prints the exception and sets exit code 1 on
 * failure.
 */
namespace GALVENO.CISystem
{
    using System;
    using System.Data.Common;

    internal class Program
    {
        private static void Main(string[] args)
        {
            using (var db = new CI.DAL.CIContext())
            {
                // Only a missing database is created, so an existing one keeps its data and is
                // only altered.
                if (db.DatabaseExists())
                {
                    try
                    {
                        db.UpdateSchema();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error updating database, " + ex.ToString());
                        // Returning here skips the success message; the exit code tells callers
                        // of the failure.
                        Environment.ExitCode = 1;
                        return; 
                    }
                    Console.WriteLine("Database updated");
                }
                else 
                {
                    try
                    {
                        db.CreateDatabase();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error creating database, " + ex.ToString());
                        Environment.ExitCode = 1;
                        return; 
                    }
                    Console.WriteLine("Database created");
                }
            }
        }
    }
}
