// Does what the Delphi client does: loads the proxy, logs in, applies a delta, reads it back and asks the server's date.
using System;
using System.Text;
using Midas;
using RemoteClient;

namespace Host
{
    /// <summary>
    /// Expects four arguments: the two values for Set_Appserver, which the tests give as server
    /// name and port, then the two login values; with fewer, indexing args throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var proxy = new ServerProxy();
            // kactus and appServer are one proxy object seen through two interfaces, so the
            // IAppServer calls below share the session that the login opens.
            IServerProxy kactus = proxy;
            IAppServer appServer = proxy;
            kactus.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int login = kactus.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("Login: " + login + (login == 0 ? "" : " " + error));
            if (login == 0)
            {
                object ownerData = null;
                int errorCount;
                appServer.AS_ApplyUpdates("dspEmpleados", Encoding.UTF8.GetBytes("delta of dspEmpleados"), -1, out errorCount, ref ownerData);
                Console.WriteLine("Applied, errors: " + errorCount);
                // DBNull.Value stands for no parameters; the tests expect it to reach the server
                // as one empty string.
                object parameters = DBNull.Value;
                int recsOut;
                object packet = appServer.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, null, ref parameters, ref ownerData);
                Console.WriteLine("Read back: " + (packet is byte[] ? Encoding.UTF8.GetString((byte[])packet) : packet));
                Console.WriteLine("Server date: " + kactus.BuscarFechaServidor());
            }
            proxy.Dispose();
        }
    }
}
