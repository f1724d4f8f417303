// Plays the COM client's part: connects, logs in, asks the server's date and closes.
// Arguments: host, port, user, password.
using System;
using System.Runtime.InteropServices;
using EvtaRio;

namespace Example
{
    class Example
    {
        static void Main(string[] args)
        {
            MelteNor gateway = new MelteNor();
            // Host and port, both strings, are set before any call to the server.
            gateway.Set_Appserver(args[0], args[1]);
            try
            {
                object dataOut;
                string error;
                int resultado = gateway.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                // dataOut is typed object; when it is not an array, an empty text is printed,
                // since string.Join would throw on null.
                object[] datos = dataOut as object[];
                Console.WriteLine("Login: {0} {1} {2}", resultado, datos == null ? "" : string.Join(" ", datos), error);
                Console.WriteLine("Server date: {0}", gateway.BuscarFechaServidor());
            }
            catch (COMException e)
            {
                // Other exceptions escape Main, though finally still disposes the gateway first.
                Console.WriteLine("Error: " + e.Message);
            }
            finally
            {
                gateway.Dispose();
            }
        }
    }
}
