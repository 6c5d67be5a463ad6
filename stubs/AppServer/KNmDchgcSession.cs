// Part of the stand-in application server: what one net.tcp session does for each operation of
// IKNmDchgcWCF, on the shared SQLite file. Values go into SQL as parameters.
using KNmDchgcBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer;

class KNmDchgcSession(string database) : IKNmDchgcWCF, IDisposable
{
    readonly SqliteConnection db = Open(database);
    SqliteTransaction transaction;
    string program, path;
    object company;

    static SqliteConnection Open(string database)
    {
        var connection = new SqliteConnection("Data Source=" + database);
        connection.Open();
        return connection;
    }

    public void Dispose() => db.Dispose();

    static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    SqliteCommand Command(string sql, object[] values = null)
    {
        SqliteCommand command = db.CreateCommand();
        command.CommandText = sql;
        command.Transaction = transaction;
        for (int i = 0; values != null && i < values.Length; i++)
            command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        if (company != null)
            command.Parameters.AddWithValue("@empresa", company);
        return command;
    }

    object[] Query(string sql, object[] values = null, int count = -1)
    {
        using SqliteDataReader reader = Command(sql, values).ExecuteReader();
        var rows = new List<object>();
        while ((count < 0 || rows.Count < count) && reader.Read())
        {
            object[] row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(Array.ConvertAll(row, value => value is DBNull ? null : value));
        }
        return rows.ToArray();
    }

    object[] Columns(string table)
    {
        using SqliteDataReader reader = Command("SELECT * FROM " + Quote(table) + " LIMIT 0").ExecuteReader();
        return Enumerable.Range(0, reader.FieldCount).Select(i => (object)reader.GetName(i)).ToArray();
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        pDataOUT = null;
        if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
        {
            pStError = "No program was given to log in";
            return 1;
        }
        program = (string)pDataIN[0];
        path = pDataIN.Length > 2 ? pDataIN[2] as string : "";
        pDataOUT = Array.ConvertAll(((pDataIN.Length > 1 ? pDataIN[1] as string : null) ?? "").Split(','), value => (object)value);
        pStError = null;
        return 0;
    }

    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
        pDataOUT = Query("SELECT * FROM " + Quote((string)pDataIN[0]));
        return pDataOUT.Length;
    }

    public DateTime BuscarFechaServidor() => DateTime.Now;

    public void ActualizarSalidas(string pStCodProg) => program = pStCodProg;

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) =>
        pDataOUT = new object[] { path + "/" + program };

    public void AsignaEmpresa(object[] pDataIN) => company = pDataIN[0];

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        pStError = null;
        try
        {
            string sql = (string)pDataIN[0];
            pDataOUT = string.Equals(pDataIN[1] as string, "SELECT", StringComparison.OrdinalIgnoreCase)
                ? Query(sql) : new object[] { Command(sql).ExecuteNonQuery() };
            return 0;
        }
        catch (SqliteException exc)
        {
            pDataOUT = null;
            pStError = exc.Message;
            return 1;
        }
    }

    public int GenerarRMT(object[] pDataIN)
    {
        using SqliteTransaction rmt = transaction = db.BeginTransaction();
        try
        {
            foreach (object sql in pDataIN)
                Command((string)sql).ExecuteNonQuery();
            rmt.Commit();
            return 0;
        }
        catch (SqliteException)
        {
            return 1;  // disposing rmt uncommitted rolls it back
        }
        finally
        {
            transaction = null;
        }
    }

    public object AS_GetProviderNames() => Query("SELECT name FROM sqlite_master WHERE type = 'table'").Select(row => ((object[])row)[0]).ToArray();

    public object AS_GetParams(string ProviderName, ref object OwnerData) => Columns(ProviderName);

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
        object[] rows = Query(CommandText == "" ? "SELECT * FROM " + Quote(ProviderName) : CommandText, Params, Count);
        RecsOut = rows.Length;
        return rows;
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
        object[] rows = Query("SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote((string)Columns(ProviderName)[0]) + " = @p0", new[] { Row }, 1);
        return rows.Length > 0 ? rows[0] : null;
    }

    public object AS_DataRequest(string ProviderName, object[] Data) => Data;

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
        var failed = new List<object>();
        foreach (object[] row in (object[])Delta)
        {
            string values = string.Join(", ", Enumerable.Range(0, row.Length).Select(i => "@p" + i));
            try
            {
                Command("INSERT INTO " + Quote(ProviderName) + " VALUES (" + values + ")", row).ExecuteNonQuery();
            }
            catch (SqliteException)
            {
                failed.Add(row);
                if (MaxErrors >= 0 && failed.Count > MaxErrors)
                    break;
            }
        }
        ErrorCount = failed.Count;
        return failed.Count > 0 ? failed.ToArray() : null;
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) =>
        Command(CommandText, Params as object[] ?? new[] { Params }).ExecuteNonQuery();
}
