// Does the part of the Delphi host, which can't run here:
// mono KNmPasypBD.Example.exe host port usuario clave [sql ...]
using System;
using System.Runtime.InteropServices;

namespace KNmPasypBD.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Disposing the component at the end of this block releases its server session; the
            // tests show that calls made after Dispose fail.
            using (var componente = new KNmPasyp())
            {
                // The first two arguments are host and port; with fewer than four arguments,
                // args[2] or args[3] throws IndexOutOfRangeException before any output.
                componente.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // The login code is printed but never checked, so a failed login still goes on to
                // the calls below.
                int codigo = componente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
                Console.WriteLine("ProgramLogin: {0} {1} {2}", codigo, Texto(datos), error);
                try
                {
                    Console.WriteLine("BuscarFechaServidor: {0}", componente.BuscarFechaServidor());
                    // Each argument from the fifth on is sent as a separate statement with no
                    // parameters.
                    for (int i = 4; i < args.Length; i++)
                    {
                        codigo = componente.EjecutarSQL(new object[] { args[i] }, out datos, out error);
                        Console.WriteLine("EjecutarSQL: {0} {1} {2}", codigo, Texto(datos), error);
                    }
                }
                catch (COMException e)
                {
                    // Server faults reach the component's caller as COMException, which carries
                    // the server's message.
                    Console.WriteLine(e.Message);
                    return 1;
                }
            }
            return 0;
        }

        private static string Texto(object datos)
        {
            // Arrays are joined, so {"ana", date} prints as "ana | date"; a null result prints as
            // an empty string.
            return datos is object[] ? string.Join(" | ", (object[])datos) : datos + "";
        }
    }
}
