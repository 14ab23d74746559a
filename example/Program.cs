// Does the COM client's part: creates KAcPaesc, connects, logs in and asks the server's date.
// Arguments: host port user password
using System;
using KAcPaescBD;

using (var client = new KAcPaesc())
{
    client.Set_Appserver(args[0], args[1]);
    int result = client.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
    Console.WriteLine("login: " + result + " " + error);
    Console.WriteLine("server date: " + client.BuscarFechaServidor());
}
