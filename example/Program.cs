/*
 * Drives one KNmPrein session from the command line: it points the client at the server, logs in,
 * and stops if the login reports a failure. After a successful login it prints the server clock
 * and a SQL result, stores a packet under one provider name, then reads that packet and the
 * provider names back.
 */
using System;
using System.Text;
using KNmPreinBD;

namespace Example
{
    /// <summary>
    /// Does what a COM caller of KNmPrein does: Example.exe SERVER PORT USER.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            KNmPrein prein = new KNmPrein();
            // args[0] and args[1] are the server and port, so fewer than three arguments throws
            // IndexOutOfRangeException here or at args[2] below.
            prein.Set_Appserver(args[0], args[1]);

            Object dataOut;
            String error;
            int result = prein.ProgramLogin(new Object[] { args[2] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + Show(dataOut) + " " + error);
            // A nonzero result or any error text ends the run, because every later call needs a
            // logged-in session.
            if (result != 0 || error != "")
            {
                return;
            }

            Console.WriteLine("BuscarFechaServidor: " + prein.BuscarFechaServidor());

            result = prein.EjecutarSQL(new Object[] { "SELECT 1" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + result + " " + Show(dataOut) + " " + error);

            int errorCount;
            Object ownerData = null;
            // The packet is stored under "dspEjemplo", and AS_GetRecords below asks for the same
            // name to read it back.
            prein.AS_ApplyUpdates("dspEjemplo", Encoding.UTF8.GetBytes("paquete de datos"), 0, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: ErrorCount " + errorCount);

            int recsOut;
            Object parameters = DBNull.Value;
            byte[] packet = (byte[])prein.AS_GetRecords("dspEjemplo", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString(packet) + ", RecsOut " + recsOut);
            Console.WriteLine("AS_GetProviderNames: " + prein.AS_GetProviderNames());

            prein.Dispose();
        }

        private static String Show(Object value)
        {
            Object[] array = value as Object[];
            // Only object arrays are bracketed, so a login answer of { "ana", time } prints as
            // "[ana, time]". Any other value goes through Convert.ToString, which gives "" for
            // null.
            return array == null ? Convert.ToString(value) : "[" + String.Join(", ", array) + "]";
        }
    }
}
