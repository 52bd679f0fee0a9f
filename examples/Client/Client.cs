// Does what a COM client of KNmCcont does: connects, logs in, then calls every other member once
// with the values given and prints what the application server answers.
using System;
using System.Linq;
using System.Text;
using KNmCcontBD;

namespace Client
{
    public static class Program
    {
        /// <summary>
        /// Arrays print as their elements joined by commas in braces, so new object[] { "a", "b" }
        /// prints as {a,b}. Any other value goes through string concatenation, so null prints as
        /// nothing.
        /// </summary>
        private static string Show(object value)
        {
            var array = value as object[];
            return array != null ? "{" + string.Join(",", array) + "}" : value + "";
        }

        public static int Main(string[] args)
        {
            // At least one value must follow the password; with fewer arguments the usage line is
            // printed and the exit code is 2.
            if (args.Length < 5)
            {
                Console.WriteLine("usage: Client.exe host port user password value...");
                return 2;
            }
            // Every argument from the fifth on becomes one object in values: for "h 8523 ana pw a
            // b", values is {a,b} and joined is "a,b".
            object[] values = args.Skip(4).ToArray<object>();
            string joined = string.Join(",", values);
            // owner starts null and parameters starts as DBNull.Value; both go by ref to the
            // provider calls below, and every call reuses dataOut.
            object dataOut, owner = null, parameters = DBNull.Value;
            string error;
            int count;

            var server = new KNmCcont();
            server.Set_Appserver(args[0], args[1]);
            // Only a result of 1 ends the run, printing the error text and returning exit code 1;
            // any other result carries on.
            if (server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("ProgramLogin: " + Show(dataOut));
            Console.WriteLine("Generic: " + server.Generic(values, out dataOut) + " " + Show(dataOut));
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            server.ActualizarSalidas(joined);
            Console.WriteLine("ActualizarSalidas: done");
            server.BuscarPathProgramaArreglo(values, joined, "", args[2], out dataOut);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Show(dataOut));
            Console.WriteLine("GenerarRMT: " + server.GenerarRMT(values));
            server.AsignaEmpresa(values);
            Console.WriteLine("AsignaEmpresa: done");
            Console.WriteLine("EjecutarSQL: " + server.EjecutarSQL(values, out dataOut, out error) + " " + Show(dataOut));
            Console.WriteLine("Procesar: " + server.Procesar(values, out dataOut, out error) + " " + Show(dataOut));
            Console.WriteLine("Progreso: " + server.Progreso(values, out dataOut, out error) + " " + Show(dataOut));

            server.AS_ApplyUpdates("Example", Encoding.UTF8.GetBytes(joined), -1, out count, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + count + " errors");
            var packet = (byte[])server.AS_GetRecords("Example", -1, out count, 0, "", ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords: " + count + " " + Encoding.UTF8.GetString(packet));
            Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
            Console.WriteLine("AS_GetParams: " + server.AS_GetParams("Example", ref owner));
            Console.WriteLine("AS_RowRequest: " + server.AS_RowRequest("Example", joined, 0, ref owner));
            Console.WriteLine("AS_DataRequest: " + server.AS_DataRequest("Example", values));
            server.AS_Execute("Example", joined, ref parameters, ref owner);
            Console.WriteLine("AS_Execute: done");
            server.Dispose();
            return 0;
        }
    }
}
