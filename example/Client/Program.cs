/*
 * Plays a COM client's part against the server named on the command line. It creates a KNmPretr
 * and uses it through two interfaces it implements. It calls ProgramLogin with the given user and
 * stops if that returns 1. Otherwise it rebuilds and fills a clientes table through EjecutarSQL,
 * then reads it back through both EjecutarSQL and AS_GetRecords, printing each answer. A
 * COMException thrown inside the try is printed, and the object is disposed either way.
 */
using System;
using System.Runtime.InteropServices;
using KNmPretrBD;

namespace Client
{
    /// <summary>
    /// Does a COM client's part: creates KNmPretr and works through IKNmPretr and Midas.IAppServer.
    /// Run as: dotnet run --project example/Client -- host:port service user
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmPretr pretr = new KNmPretr();
            IKNmPretr client = pretr;
            Midas.IAppServer provider = pretr;
            try
            {
                client.Set_Appserver(args[0], args[1]);
                int retorno = client.ProgramLogin(new object[] { args[2] }, out object dataOut, out string error);
                Console.WriteLine("ProgramLogin: " + retorno + " " + Show(dataOut) + " " + error);
                if (retorno == 1)
                    return;
                Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
                client.EjecutarSQL(new object[] { "DROP TABLE IF EXISTS clientes; CREATE TABLE clientes (codigo, nombre)" }, out dataOut, out error);
                client.EjecutarSQL(new object[] { "INSERT INTO clientes VALUES (?1, ?2), (?3, ?4)", 1, "Ana", 2, "Luis" }, out dataOut, out error);
                client.EjecutarSQL(new object[] { "SELECT codigo, nombre FROM clientes" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + Show(dataOut) + error);
                Console.WriteLine("AS_GetProviderNames: " + provider.AS_GetProviderNames());
                object parameters = DBNull.Value;
                object ownerData = null;
                object records = provider.AS_GetRecords("clientes", -1, out int recsOut, 0, "", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " " + Show(records));
            }
            catch (COMException e)
            {
                Console.WriteLine("COMException: " + e.Message);
            }
            finally
            {
                pretr.Dispose();
            }
        }

        private static string Show(object value)
        {
            // Nested arrays print recursively, so a two-row result prints as { { 1, Ana }, { 2,
            // Luis } }.
            return value is object[] array ? "{ " + string.Join(", ", Array.ConvertAll(array, Show)) + " }" : Convert.ToString(value);
        }
    }
}
