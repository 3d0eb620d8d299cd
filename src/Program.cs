/*
 * Starts a query with the begin/end asynchronous reader pattern, prints a dot every 250 ms until
 * it completes, then prints each row's first column.
 */
using System;
using System.Data.SqlClient;
using System.Threading;

namespace Async {
    class SqlAsyncReaderDemo {
        
        [STAThread]
        static void Main(string[] args) {
            SqlConnection cn = new SqlConnection(@"server=.;integrated security=sspi;database=AdventureWorks");
            SqlCommand cmd = new SqlCommand(@"select * from person.ContactType;waitfor delay '00:00:02'", cn);
            try {
                cn.Open();
                IAsyncResult ar = cmd.BeginExecuteReader();
                Console.WriteLine("After BeginExecute");
                // The query's two-second delay keeps the result pending, so about eight dots (2000
                // ms / 250 ms) print before completion.
                while(!ar.IsCompleted) {
                    Console.Write(".");
                    Thread.Sleep(250);
                }
                // Takes the same IAsyncResult that BeginExecuteReader returned.
                SqlDataReader dr = cmd.EndExecuteReader(ar);
                while(dr.Read()) {
                    Console.WriteLine(dr[0]);
                }
            }
            catch(Exception ex) {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            finally {
                cn.Dispose();
                cmd.Dispose();
            }
            Console.ReadLine();
        }
    }
}
