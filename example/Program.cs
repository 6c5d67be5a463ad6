// The COM client's part: connect, log in, run one SQL statement, print what comes back, close.
// Usage: Example HOST PORT STATEMENT COMMAND_TYPE   (COMMAND_TYPE: SELECT, INSERT, CREATE, ...)
using KNmDchgcBD;

var gateway = new KNmDchgc();
gateway.Set_Appserver(args[0], args[1]);
gateway.ProgramLogin(new object[] { "EXAMPLE", "", "/example" }, out _, out _);
int result = gateway.EjecutarSQL(new object[] { args[2], args[3] }, out object rows, out string error);
Console.WriteLine(result);
if (result != 0)
    Console.WriteLine(error);
else
    foreach (object row in (object[])rows)
        Console.WriteLine(row is object[] values ? string.Join(" | ", values) : row);
gateway.Dispose();
