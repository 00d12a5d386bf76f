// Does the Delphi client's part: creates KNmPldom as COM would, logs in, reads the server's date,
// stores a packet through AS_ApplyUpdates and reads it back through AS_GetRecords.
// Usage: mono Example.exe HOST PORT USER
using System;
using KNmPldomBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmPldom kactus = new KNmPldom();
            // Must precede every other call: it builds the channel all members use.
            kactus.Set_Appserver(args[0], args[1]);
            object pDataOUT;
            string pTxtError;
            // 0 is also returned when the server can't be reached, with the reason in pTxtError.
            int i = kactus.ProgramLogin(new object[] { args[2] }, out pDataOUT, out pTxtError);
            Console.WriteLine("ProgramLogin: " + i + (i == 0 ? "" : " " + pTxtError));
            if (i == 0)
            {
                Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());
                int ErrorCount, RecsOut;
                object OwnerData = null, Params = DBNull.Value;
                kactus.AS_ApplyUpdates("dspEmpleados", new object[] { "1001", "Ana Pérez" }, -1, out ErrorCount, ref OwnerData);
                // Params as DBNull is sent as { "" }; the cast expects the stored packet back as
                // object[].
                object[] paquete = (object[])kactus.AS_GetRecords("dspEmpleados", -1, out RecsOut, 0, null, ref Params, ref OwnerData);
                Console.WriteLine("Paquete leído: " + string.Join(", ", paquete));
            }
            kactus.Dispose();
        }
    }
}
