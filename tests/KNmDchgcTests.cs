using System.Runtime.InteropServices;
using KNmDchgcBD;
using Xunit;

public class KNmDchgcTests(AppServerProcess server) : IClassFixture<AppServerProcess>
{
    static KNmDchgc Connect(string port)
    {
        var gateway = new KNmDchgc();
        gateway.Set_Appserver("localhost", port);
        // The path found later is "/apps" + "/" + program, here "/apps/PROG".
        Assert.Equal(0, gateway.ProgramLogin(new object[] { "PROG", "a,b", "/apps" }, out _, out _));
        return gateway;
    }

    static object[] Select(KNmDchgc gateway, string sql)
    {
        Assert.Equal(0, gateway.EjecutarSQL(new object[] { sql, "SELECT" }, out object rows, out _));
        return (object[])rows;
    }

    static void Run(KNmDchgc gateway, string sql) =>
        Assert.Equal(0, gateway.EjecutarSQL(new object[] { sql, "EXECUTE" }, out _, out _));

    [Fact]
    public void CallBeforeSetAppserverIsComException()
    {
        var gateway = new KNmDchgc();
        // No Set_Appserver call yet, so there is no server to reach, and the call throws instead
        // of returning a code.
        Assert.Throws<COMException>(() => gateway.ProgramLogin(new object[] { "P" }, out _, out _));
    }

    [Fact]
    public void ConnectAndLogIn()
    {
        using var gateway = new KNmDchgc();
        gateway.Set_Appserver("localhost", server.Port);
        Assert.Equal(0, gateway.ProgramLogin(new object[] { "PROG", "a,b", "/apps" }, out object parameters, out _));
        // The second login value is split at commas: "a,b" gives "a" and "b".
        Assert.Equal(new object[] { "a", "b" }, parameters);

        // An empty program name is refused with return 1 and a reason, not an exception.
        Assert.Equal(1, gateway.ProgramLogin(new object[] { "" }, out _, out string reason));
        Assert.False(string.IsNullOrEmpty(reason));
    }

    [Fact]
    public void EjecutarSQLRunsStatementsAndReportsSQLiteErrors()
    {
        using var gateway = Connect(server.Port);
        Run(gateway, "CREATE TABLE sql_rows (id INTEGER, name TEXT)");
        Assert.Equal(0, gateway.EjecutarSQL(new object[] { "INSERT INTO sql_rows VALUES (1, 'uno'), (2, NULL)", "INSERT" }, out object affected, out _));
        // A non-query returns a one-element array holding the affected row count.
        Assert.Equal(new object[] { 2 }, affected);
        // SQLite integers come back as long, so 1L, and NULL comes back as null.
        Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, null } }, Select(gateway, "SELECT * FROM sql_rows"));

        // A SQL error is returned as code 1 with SQLite's message, not thrown.
        Assert.Equal(1, gateway.EjecutarSQL(new object[] { "SELEC 1", "SELECT" }, out _, out string error));
        Assert.Contains("syntax error", error);
    }

    [Fact]
    public void GenericReturnsTheTableRows()
    {
        using var gateway = Connect(server.Port);
        Run(gateway, "CREATE TABLE generic_rows (id INTEGER)");
        Run(gateway, "INSERT INTO generic_rows VALUES (7), (8)");
        // The return value is the number of rows.
        Assert.Equal(2, gateway.Generic(new object[] { "generic_rows" }, out object rows));
        Assert.Equal(new object[] { new object[] { 7L }, new object[] { 8L } }, rows);

        // DBNull goes to the server as a one-element array holding "", which names no table.
        Assert.Contains("no such table", Assert.Throws<COMException>(() => gateway.Generic(DBNull.Value, out _)).Message);
    }

    [Fact]
    public void BuscarFechaServidorIsTheServerTime()
    {
        using var gateway = Connect(server.Port);
        // Server and test run on one machine, so a minute either way allows for the round trip.
        Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidasChangesTheProgramThatBuscarPathFinds()
    {
        using var gateway = Connect(server.Port);
        gateway.ActualizarSalidas("OTHER");
        gateway.BuscarPathProgramaArreglo(new object[] { "a" }, "", "U", "user", out object path);
        // The program set by ActualizarSalidas replaces PROG from the login.
        Assert.Equal(new object[] { "/apps/OTHER" }, path);
    }

    [Fact]
    public void GenerarRMTCommitsAllOrRollsBackAll()
    {
        using var gateway = Connect(server.Port);
        Run(gateway, "CREATE TABLE rmt_rows (id INTEGER)");
        Assert.Equal(0, gateway.GenerarRMT(new object[] { "INSERT INTO rmt_rows VALUES (1)", "INSERT INTO rmt_rows VALUES (2)" }));
        // The third statement fails on a missing table, so the insert of 3 and the delete are
        // rolled back with it, leaving rows 1 and 2.
        Assert.Equal(1, gateway.GenerarRMT(new object[] { "INSERT INTO rmt_rows VALUES (3)", "DELETE FROM rmt_rows", "INSERT INTO missing VALUES (4)" }));
        Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, Select(gateway, "SELECT * FROM rmt_rows ORDER BY id"));
    }

    [Fact]
    public void AsignaEmpresaIsGivenToLaterStatements()
    {
        using var gateway = Connect(server.Port);
        gateway.AsignaEmpresa(new object[] { "ACME" });
        // The company is bound as @empresa to every later statement of the session.
        Assert.Equal(new object[] { new object[] { "ACME" } }, Select(gateway, "SELECT @empresa"));
    }

    [Fact]
    public void ProviderDataIsRead()
    {
        using var gateway = Connect(server.Port);
        Run(gateway, "CREATE TABLE provider_read (id INTEGER, name TEXT)");
        Run(gateway, "INSERT INTO provider_read VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
        object owner = "owner";

        Assert.Contains("provider_read", (object[])gateway.AS_GetProviderNames());
        Assert.Equal(new object[] { "id", "name" }, gateway.AS_GetParams("provider_read", ref owner));
        object parameters = DBNull.Value;
        // Count 2 stops after two of the three rows. The null CommandText still reads the whole
        // table, so it reaches the server as an empty string.
        Assert.Equal(2, ((object[])gateway.AS_GetRecords("provider_read", 2, out int count, 0, null, ref parameters, ref owner)).Length);
        Assert.Equal(2, count);
        // A DBNull parameter list comes back through the ref argument as an empty string.
        Assert.Equal("", parameters);
        parameters = new object[] { 3 };
        Assert.Equal(new object[] { new object[] { "tres" } },
            gateway.AS_GetRecords("provider_read", -1, out _, 0, "SELECT name FROM provider_read WHERE id = @p0", ref parameters, ref owner));
        // The row is matched on the table's first column, id, here 2.
        Assert.Equal(new object[] { 2L, "dos" }, gateway.AS_RowRequest("provider_read", 2, 0, ref owner));
        Assert.Equal(new object[] { "x", 5 }, gateway.AS_DataRequest("provider_read", new object[] { "x", 5 }));
        // None of these calls changes the owner data.
        Assert.Equal("owner", owner);
    }

    [Fact]
    public void ProviderDataIsWritten()
    {
        using var gateway = Connect(server.Port);
        Run(gateway, "CREATE TABLE provider_write (id INTEGER, name TEXT)");
        object owner = null;
        // MaxErrors -1 sets no limit on failures. With no failed rows the server returns null,
        // which arrives as DBNull.
        Assert.Equal(DBNull.Value, gateway.AS_ApplyUpdates("provider_write", new object[] { new object[] { 1, "uno" } }, -1, out int errors, ref owner));
        Assert.Equal(0, errors);
        object parameters = new object[] { "UNO", 1 };
        // Parameters bind in order: "UNO" to @p0, 1 to @p1.
        gateway.AS_Execute("provider_write", "UPDATE provider_write SET name = @p0 WHERE id = @p1", ref parameters, ref owner);
        Assert.Equal(new object[] { new object[] { 1L, "UNO" } }, Select(gateway, "SELECT * FROM provider_write"));
    }

    [Fact]
    public void ServerFaultIsComExceptionAndTheSessionGoesOn()
    {
        using var gateway = Connect(server.Port);
        object parameters = null, owner = null;
        // The server's exception becomes a fault, surfaced as COMException carrying the SQLite
        // message.
        var fault = Assert.Throws<COMException>(() => gateway.AS_Execute("none", "DELETE FROM no_such_table", ref parameters, ref owner));
        Assert.Contains("no such table: no_such_table", fault.Message);
        // The session still answers after the fault, with its login state intact.
        gateway.BuscarPathProgramaArreglo(null, "", "", "", out object path);
        Assert.Equal(new object[] { "/apps/PROG" }, path);
    }

    [Fact]
    public void DisposeClosesTheSession()
    {
        var gateway = Connect(server.Port);
        gateway.Dispose();
        Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
    }

    [Fact]
    public void ServerRestartIsSurvived()
    {
        // Uses its own server process, so killing it leaves the shared one untouched.
        using var restarted = new AppServerProcess();
        using var gateway = Connect(restarted.Port);
        restarted.Kill();
        restarted.Start();
        // The gateway reconnects to the new process. That database has no tables, so the list is
        // empty.
        Assert.Empty((object[])gateway.AS_GetProviderNames());
        gateway.BuscarPathProgramaArreglo(null, "", "", "", out object path);
        // The new server session knows nothing of the login, so this path shows that the login was
        // repeated on reconnect.
        Assert.Equal(new object[] { "/apps/PROG" }, path);
    }

    [Fact]
    public void AWriteWhoseReplyIsLostIsNotSentAgain()
    {
        using var link = new DroppingLink(server.Port);
        using var gateway = Connect(link.Port);
        Run(gateway, "CREATE TABLE lost_replies (id INTEGER)");
        link.DropNextReply = true;
        // The insert reaches the server, but its reply is dropped, so the call throws.
        Assert.Throws<COMException>(() => gateway.EjecutarSQL(new object[] { "INSERT INTO lost_replies VALUES (1)", "INSERT" }, out _, out _));
        link.DropNextReply = true;
        object owner = null;
        Assert.Throws<COMException>(() => gateway.AS_ApplyUpdates("lost_replies", new object[] { new object[] { 2 } }, -1, out _, ref owner));
        // Exactly one row with each id shows that neither write was sent again. This read also
        // shows that the gateway reconnects after a dropped link.
        Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, Select(gateway, "SELECT id FROM lost_replies ORDER BY id"));
    }
}
