/*
 * Reads the daily log file back as text and counts literal response markers in it; Program uses
 * leeArchivo for its counting command.
 */
using System;
using System.IO;


namespace dispensa
{
    class contadorTarjetas
    {
        //Retorna la cantidad de tarjetas entregadas
        static public int obtenerContadorEntregas(string cad)
        {
            string texto;

            // Builds the same "log dd-MM-yy.txt" name Program writes to, so it counts only today's
            // entries.
            texto = leeArchivo("log "+DateTime.Now.ToString("dd-MM-yy")+".txt");
            

            string txToFind = "RESPUESTA:PROCESO EXITOSO";
            // Counts non-overlapping matches; 0 when the log is missing, since leeArchivo then
            // returns an empty string.
            int count = System.Text.RegularExpressions.Regex.Matches(texto, txToFind).Count;

            
            return count;
        }


        static public int obtenerContadorNegativas(string cad)
        {
            string texto;

            // Same daily log as obtenerContadorEntregas; only the marker text differs.
            texto = leeArchivo("log " + DateTime.Now.ToString("dd-MM-yy") + ".txt");


            string txToFind = "RESPUESTA:NEGATIVA CODIGO";
            int count = System.Text.RegularExpressions.Regex.Matches(texto, txToFind).Count;


            return count;
        }

        static public string leeArchivo(string arc)
        {
            string str = "";
            StreamReader ag;

            try
            {
                // Returns the lines of the file, each followed by '\r', which matches the
                // terminator Program uses when appending. On a missing or unreadable file, the
                // exception message is printed and the text read so far is returned.
                ag = new StreamReader(arc); //lee archivo
                string aux = ag.ReadLine();
                
                while (aux != null)
                {
                    

                    str = str + aux +"\r";
                    aux = ag.ReadLine();   //Lee la siguiente linea

                }
                ag.Close();
            }
            catch (Exception f) { Console.WriteLine("Exception: " + f.Message); }
            finally { Console.WriteLine(""); }

            return str;

        }


    }
}
