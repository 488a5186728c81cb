/*
 * Runs the built dispensa.dll as a child dotnet process in a fresh temporary folder and checks
 * three results: the exit code, the last line printed, and today's log file. The helper correr
 * copies the two text files in, starts the process, reads its output and log, and always deletes
 * the folder in finally. The tests cover a good command, an unknown or missing command, and a
 * wrong token.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace dispensa.Tests
{
    //Corre el programa como lo llama el kiosco, en una carpeta de trabajo con los archivos que se entregan
    public class ProgramTests
    {
        static (int codigo, string[] salida, string log) correr(string argumentos)
        {
            string carpeta = Directory.CreateTempSubdirectory().FullName;
            try
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, "configuraciones.txt"), Path.Combine(carpeta, "configuraciones.txt"));
                File.Copy(Path.Combine(AppContext.BaseDirectory, "mensajes.txt"), Path.Combine(carpeta, "mensajes.txt"));

                ProcessStartInfo psi = new ProcessStartInfo("dotnet") { WorkingDirectory = carpeta, RedirectStandardOutput = true };
                psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "dispensa.dll"));
                // Empty pieces are dropped, so an empty string passes no arguments at all, as the
                // second InlineData case needs.
                foreach (string a in argumentos.Split(' ', StringSplitOptions.RemoveEmptyEntries)) psi.ArgumentList.Add(a);

                using Process p = Process.Start(psi);
                // Reading standard output to the end before WaitForExit keeps the child from
                // blocking on a full output pipe.
                string salida = p.StandardOutput.ReadToEnd();
                p.WaitForExit();

                // The log name uses today's date, as in "log 05-03-24.txt".
                string log = File.ReadAllText(Path.Combine(carpeta, "log " + DateTime.Now.ToString("dd-MM-yy") + ".txt"));
                // Output is split on '\n' and trimmed, so Windows line endings leave no '\r'; the
                // log text stays raw, which is why the log patterns end in "\r".
                return (p.ExitCode, salida.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), log);
            }
            finally { Directory.Delete(carpeta, true); }
        }

        [Fact]
        public void ProtocoloConTokenCeroImprimeYRegistraElIdentificadorDelProcesador()
        {
            var (codigo, salida, log) = correr("0 0 protocolo");

            string id = salida[salida.Length - 1];
            Assert.Equal(1, codigo);
            Assert.Matches("^[0-9A-Za-z]{8,}$", id);
            // Anchored at both ends, the pattern means the log holds just one line: date, time,
            // the printed identifier and '\r'.
            Assert.Matches("^[0-9/]{8} [0-9:]{8} " + id + "\r$", log);
        }

        [Theory]
        [InlineData("0 0 nocomando")]
        [InlineData("")]
        public void ComandoQueNoEstaEnConfiguracionesEsInexistente(string argumentos)
        {
            var (codigo, salida, log) = correr(argumentos);

            Assert.Equal(1, codigo);
            Assert.Equal("Comando inexistente", salida[salida.Length - 1]);
            Assert.EndsWith(" Comando inexistente\r", log);
        }

        [Fact]
        public void TokenErradoDetieneElComando()
        {
            var (codigo, salida, log) = correr("abc 3 comando2");

            Assert.Equal(1, codigo);
            Assert.Equal("Token errado", salida[salida.Length - 1]);
            Assert.Matches("^[0-9/]{8} [0-9:]{8} Token errado\r$", log);
        }
    }
}
