// Stand-in for the application server: one session's service object. Every answer is computed
// from its input and from the SQLite store in memory that all sessions share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using KNmPretrBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Session : IKNmPretrWCF
    {
        private static int sessions;
        private readonly SqliteConnection store;
        private readonly string programs;

        /// <summary>Null until ProgramLogin has succeeded in this session.</summary>
        public string User { get; private set; }

        /// <summary>The company that AsignaEmpresa gave this session.</summary>
        public object Company { get; private set; }

        public Session(SqliteConnection store, string programs)
        {
            this.store = store;
            this.programs = programs;
        }

        /// <summary>
        /// Runs the SQL with the values as its parameters ?1, ?2, …; each row comes back as an
        /// object[], with a database null as null.
        /// </summary>
        private object[] Query(string sql, object[] values)
        {
            lock (store)
            {
                using SqliteCommand command = store.CreateCommand();
                command.CommandText = sql;
                for (int i = 0; values != null && i < values.Length; i++)
                    command.Parameters.AddWithValue("?" + (i + 1), values[i] ?? DBNull.Value);
                using SqliteDataReader reader = command.ExecuteReader();
                List<object> rows = new List<object>();
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(Array.ConvertAll(row, value => value is DBNull ? null : value));
                }
                return rows.ToArray();
            }
        }

        private static string Table(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        private void Log(string operation, object input)
        {
            Console.WriteLine(operation + " " + User + ": " + (input is object[] array ? string.Join(", ", array) : input));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ErrorCount = 0;
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", row.Select((_, i) => "?" + (i + 1))) + ")", row);
                }
                catch (SqliteException)
                {
                    if (++ErrorCount > MaxErrors && MaxErrors >= 0)
                        break;
                }
            }
            // Always null, so no failed rows come back, unlike a Midas provider, whose
            // AS_ApplyUpdates returns the records it could not apply; here only ErrorCount tells
            // of failures.
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = string.IsNullOrEmpty(CommandText) ? Query("SELECT * FROM " + Table(ProviderName), null) : Query(CommandText, Params);
            if (Count >= 0 && rows.Length > Count)
                Array.Resize(ref rows, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data) => Data;

        public object AS_GetProviderNames()
        {
            return string.Join("\n", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null).Select(row => ((object[])row)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Query("SELECT name FROM pragma_table_info(?1)", new object[] { ProviderName }).Select(row => ((object[])row)[0]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) => Row;

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, Params as object[] ?? new[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN?.Length > 0 ? Convert.ToString(pDataIN[0]) : null;
            pDataOUT = null;
            if (string.IsNullOrEmpty(user))
            {
                pStError = "No user given";
                return 1;
            }
            User = user;
            pDataOUT = new object[] { user, Interlocked.Increment(ref sessions) };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public void ActualizarSalidas(string pStCodProg) => Log("ActualizarSalidas", pStCodProg);

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, name =>
            {
                string path = Path.GetFullPath(Path.Combine(programs, Convert.ToString(name)));
                return (object)(File.Exists(path) ? path : "");
            });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
            Company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Query(Convert.ToString(pDataIN[0]), pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }
    }
}
