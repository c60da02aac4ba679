/*
 * Runs KNmMaper against an application server from start to finish. It sets the host and port from
 * the arguments and logs in with the user and password. It exits with 1 if ProgramLogin returns
 * nonzero. Otherwise it prints the server date, stores two rows under the Clientes provider, reads
 * them back with a count of -1 and prints each row before disposing the client.
 */
using System;
using KNmMaperBD;

namespace KNmMaperExample
{
    /// <summary>
    /// Does a COM client's part: connects, logs in, asks the server's date, stores two rows and reads them back.
    /// Usage: KNmMaperExample host port user password
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            KNmMaper maper = new KNmMaper();
            maper.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int login = maper.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            // A nonzero result means the login was refused, and the client is still disposed
            // before returning 1.
            if (login != 0)
            {
                maper.Dispose();
                return 1;
            }
            Console.WriteLine("BuscarFechaServidor: " + maper.BuscarFechaServidor());
            int errorCount;
            int recsOut;
            object ownerData = null;
            object parameters = DBNull.Value;
            maper.AS_ApplyUpdates("Clientes", new object[] { "1;Ana", "2;Luis" }, -1, out errorCount, ref ownerData);
            object records = maper.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " rows");
            foreach (object row in (object[])records)
            {
                Console.WriteLine("  " + row);
            }
            maper.Dispose();
            return 0;
        }
    }
}
