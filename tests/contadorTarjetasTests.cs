/*
 * Tests the contadorTarjetas counters against a log file written into a temporary folder that is
 * made the current directory. The previous directory is restored and the folder deleted in
 * finally, even when an assertion fails.
 */
using System;
using System.IO;
using Xunit;

namespace dispensa.Tests
{
    public class contadorTarjetasTests
    {
        //Cuenta las tarjetas entregadas y negadas de hoy en el log de la carpeta de trabajo, aun tras una linea en blanco
        [Fact]
        public void CuentaEntregasYNegativasDelLogDeHoy()
        {
            string carpeta = Directory.CreateTempSubdirectory().FullName;
            string anterior = Environment.CurrentDirectory;
            Environment.CurrentDirectory = carpeta;
            try
            {
                // Before any log exists, both counters must give 0.
                Assert.Equal(0, contadorTarjetas.obtenerContadorEntregas(""));
                Assert.Equal(0, contadorTarjetas.obtenerContadorNegativas(""));

                string inicio = DateTime.Now.ToString("dd/MM/yy") + " " + DateTime.Now.ToString("HH:mm:ss");
                // Lines end in '\r' alone; of four entries, two are PROCESO EXITOSO and one is
                // NEGATIVA, hence the 2 and 1 below.
                File.WriteAllText("log " + DateTime.Now.ToString("dd-MM-yy") + ".txt",
                    inicio + " Consulta:comando1\r" +
                    inicio + " RESPUESTA:PROCESO EXITOSO \r" +
                    "\r" +
                    inicio + " RESPUESTA:NEGATIVA CODIGO N2202 \r" +
                    inicio + " RESPUESTA:PROCESO EXITOSO \r");

                Assert.Equal(2, contadorTarjetas.obtenerContadorEntregas(""));
                Assert.Equal(1, contadorTarjetas.obtenerContadorNegativas(""));
            }
            finally
            {
                Environment.CurrentDirectory = anterior;
                Directory.Delete(carpeta, true);
            }
        }
    }
}
