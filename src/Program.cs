/*
 * Runs one command against a device on a serial port and records the outcome in a daily log file.
 * Main reads the token, port number and command name from the arguments, loads command names from
 * configuraciones.txt and response texts from mensajes.txt, and checks the command and the token.
 * It then either answers from the log itself (the counting command) or writes a byte frame to the
 * port. Replies are handled on the port's event thread by DataReceivedHandler, which accumulates
 * them in respuesta and ends the process at the first pattern it recognizes. Main sleeps to give
 * the handler time; if nothing ends the process first, Main logs that no state was registered and
 * closes the port.
 */
using System;
using System.Management;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace dispensa
{
    class Program
    {
        /// <summary>
        /// Accumulates every chunk that DataReceivedHandler reads during this run. It starts null,
        /// and string concatenation treats null as empty. A pattern split across two DataReceived
        /// events is still found, because each event rescans the whole buffer.
        /// </summary>
        public static string respuesta;
        /// <summary>
        /// Response texts from mensajes.txt, filled from index 1, so the n-th line of the file
        /// becomes var_mensaje[n] and index 0 stays null. The handler and the counting command pick
        /// entries by fixed index, so the line order of mensajes.txt must match those indices.
        /// </summary>
        public static string[] var_mensaje = new string[60];

        static void Main(string[] args)
        {
            // Port number as a plain decimal; 0 means pick it from the ports present on the
            // machine.
            long com_entrada;
            string motivo,coddispositivo = "";
            string serialHD = "";
            string texto;
            string[] linea = new string[20];
            int cont=0;
            // These timestamps are captured once at start. Every entry Main writes carries the
            // start time, even after the waits of up to a minute further down. DataReceivedHandler
            // takes fresh timestamps for each event instead.
            string time = System.DateTime.Now.ToString("HH:mm:ss");
            string date = System.DateTime.Now.ToString("dd/MM/yy");
            string dateformato = System.DateTime.Now.ToString("dd-MM-yy");
            // One log file per day, named from the dd-MM-yy date in the working directory.
            // DataReceivedHandler and contadorTarjetas build the same name, so all of them read
            // and append to the same file.
            string arclog = "log " + dateformato + ".txt";
            int comandos = 0;
            
            //Primer argumento token del dispositivo
            //Segundo argumento puerto (en decimal no en hexadecimal)
            //Tercer argumento comando
            try
            {
                // A missing argument or a non-numeric port throws here. The catch then resets all
                // three values, port to 0 and both strings to "0", even if the token argument was
                // read before the failure.
                coddispositivo = args[0];
                com_entrada = long.Parse(args[1]);
                motivo = args[2];
            }
            catch(Exception e) { com_entrada = 0; motivo ="0"; coddispositivo = "0"; }
            

            // Comparisons below use == on this lower-cased text, so a command name in
            // configuraciones.txt containing capitals can never match.
            motivo = motivo.ToLower();
            
            // Echoes the parsed port and command so the caller sees what will be used.
            System.Console.WriteLine(com_entrada);
            System.Console.WriteLine(motivo);

            //*********************** 
            //Obtencion del identificador del procesador
            //***********************
            
              ManagementClass mc = new ManagementClass("Win32_Processor");
              // Enumerates the Win32_Processor instances through WMI. With several processors, the
              // loop keeps the ProcessorID of the last one. That string is the input of
              // obtenerToken and is what the protocol command prints.
              ManagementObjectCollection moc = mc.GetInstances();
              foreach (ManagementObject mo in moc)
              {
                  serialHD = mo["ProcessorID"].ToString();
              }

            //Leer archivos 
            try
            {
                //********************
                //Archivo de configuraciones 
                //********************
                StreamReader ag = new StreamReader("configuraciones.txt"); //lee archivo
                // Each line has the form "name -> value". The trimmed text after the first "->"
                // goes into linea in file order. Reading stops at the first empty line or at end
                // of file. For a line without "->", IndexOf gives -1, so Substring starts at 1 and
                // keeps all but the first character. A 21st line would overflow linea's 20 slots;
                // the exception is caught below and the earlier entries are kept.
                string aux = ag.ReadLine();    //Lee la primer linea
                while (aux != "" && aux != null)
                {
                    int posFlecha = aux.IndexOf("->");          //Cruza el lugar de todas las invertivas
                    string aux2 = aux.Substring(posFlecha + 2, aux.Length - posFlecha - 2);   //Extrae todo de diagonal hacia delanto
                    linea[cont] = aux2.Trim();
                    cont++;
                    aux = ag.ReadLine();   //Lee la siguiente linea
                }
                // Not reached when the loop throws; the catch then only prints the message.
                ag.Close();

            }
            catch (Exception f) { Console.WriteLine("Exception: " + f.Message); }
            finally { Console.WriteLine(""); }
            
            
                // The values are taken by position, so the first fourteen lines of
                // configuraciones.txt must keep this order. Slots the file did not supply are null
                // and match no command.
                string var_comando1 = linea[0];   //Codigo comando principal
                string var_comando2 = linea[1];   //Codigo comando segundo 
                string var_comando3 = linea[2];   //Codigo comando tercero 
                string var_comando4 = linea[3];   //Codigo comando cuarto
                string var_comando5 = linea[4];   //Codigo comando quinto 
                string var_comando6 = linea[5];   //Codigo comando sexto 
                string var_comando7 = linea[6];   //Codigo comando septimo
                string var_codAl = linea[7];      //Codigo comando otros
                string var_codAl2 = linea[8];     //Codigo comando otros
                string var_codAl3 = linea[9];      //Codigo comando otros
                string var_protocolo = linea[10];     //Codigo comando otros
                string var_comando1_A = linea[11];     //Codigo comando otros
                string var_comando1_T = linea[12];     //Codigo comando otros
                string var_comando_estadod = linea[13];     //Codigo comando otros

            try
            {
                //********************
                //Archivo de mensajes 
                //********************
                StreamReader ag = new StreamReader("mensajes.txt"); //lee archivo
                // Same "name -> value" format as configuraciones.txt. Values are stored from index
                // 1 and reading stops at the first blank line. More than 59 lines would overflow
                // the 60-slot array, and the exception is caught below.
                string aux = ag.ReadLine();    //Lee la primer linea

                int i = 1;
                while (aux != "" && aux != null)
                {
                    int posFlecha = aux.IndexOf("->");          //Cruza el lugar de todas las invertivas
                    string aux2 = aux.Substring(posFlecha + 2, aux.Length - posFlecha - 2);   //Extrae todo de diagonal hacia delanto
                    var_mensaje[i] = aux2.Trim();       //Obtenemos el mensaje y lo removemos todos los espacios en los extremos

                    i++;
                    aux = ag.ReadLine();   //Lee la siguiente linea
                }
                ag.Close();

            }
            catch (Exception f) { Console.WriteLine("Exception: " + f.Message); }
            finally { Console.WriteLine(""); }

            
            //***************************************
            //Validacion de comando 
            //***************************************
            comandos = 13;
            // Scans linea[0] through linea[13], which are all the configured command slots. It
            // also accepts var_codAl with "a" appended, which has no slot of its own. Example:
            // with an unknown command, no pass breaks. On the pass where indice is 13, the exit
            // branch runs, logs the failure and ends the run with code 1.
            int indice=0;

            //Validacion de comando inexistente
            while (indice <= comandos)
            {
                if (motivo == linea[indice] || motivo == var_codAl + "a") break;
                if (indice == comandos)
                {
                    Console.WriteLine("Comando inexistente");
                    // Log entries are terminated by '\r' alone; leeArchivo rebuilds the text with
                    // the same terminator, so counts by substring are unaffected.
                    System.IO.File.AppendAllText(arclog, date + " " + time + " Comando inexistente" + '\r');
                    System.Environment.Exit (1);
                    
                }
                indice++;
            }


            //*********************************
            //Validacion de dispositivo
            //**********************************
            if(motivo == var_protocolo && coddispositivo == "0")
            {
                // Asking for the protocol command with token "0" is the only path that runs
                // without a valid token. It prints and logs the processor id from which
                // obtenerToken derives the token, then exits before any port access.
                Console.WriteLine(serialHD);

                System.IO.File.AppendAllText(arclog, date + " " + time + " " + serialHD + "\r");
                System.Environment.Exit(1);
                
            }

            //**********************************
            // Validacion de token
            //**********************************
            if (coddispositivo != obtenerToken(serialHD))
            {
                // Any token other than the one obtenerToken computes from this machine's
                // ProcessorID stops the run here, before the port is touched.
                Console.WriteLine("Token errado");
                System.IO.File.AppendAllText(arclog, date + " " + time + " Token errado" + '\r');

                System.Environment.Exit(1);
            }

            //**************************************
            //Contabilizar disminucion
            //**************************************
            if (motivo == var_comando_estadod) //Es el comando para contar las disminuciones
            {
                // Reads today's log before appending its own query line, so the new entry is not
                // part of the count. A missing log yields an empty string and both counts become
                // 0.
                texto = contadorTarjetas.leeArchivo(arclog);
                System.IO.File.AppendAllText(arclog, date + " " + time + " Consulta:" + motivo + " " + '\r');

                // Counts literal occurrences, since Regex.Escape neutralises pattern characters,
                // of response texts 29 and 3. The handler logs these texts for "P2202" and
                // "P3001". mensajes.txt must supply both entries, because Regex.Escape rejects
                // null.
                int count1 = System.Text.RegularExpressions.Regex.Matches(texto, System.Text.RegularExpressions.Regex.Escape(var_mensaje[29])).Count;
                int count2 = System.Text.RegularExpressions.Regex.Matches(texto, System.Text.RegularExpressions.Regex.Escape(var_mensaje[3])).Count;


                // The three branches together print and log the smaller of the two counts.
                // Example: 7 and 5 give 5; 4 and 4 give 4.
                if (count1 == count2)
                {
                    Console.WriteLine(count1);
                    System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:CONTEO:" + count1 + " " + '\r');
                    
                }


                if ( count1 < count2 )
                {
                    Console.WriteLine(count1);
                    System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:CONTEO:" + count1 + " " + '\r');
                }


                if (count1 > count2)
                {
                    Console.WriteLine(count2);
                    System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:CONTEO:" + count2 + " " + '\r');
                }
                

                // The counting command never opens the port.
                System.Environment.Exit(1);
            }


            //*************************************
            //Identificara los puertos actuales
            //*************************************
            cont = 0;
            // With port 0, every listed port is printed and the last one is kept.
            if (com_entrada == 0)
            {
                string[] puertos = SerialPort.GetPortNames();
             
                Console.WriteLine("Puertos encontrados:");
                
                foreach (string puerto in puertos)
                {
                    Console.WriteLine(puerto);
                    
                    // Each port name has "COM" removed and the rest is parsed, so COM3 gives 3. A
                    // name not made of "COM" plus digits throws, and the run ends with an
                    // unhandled exception.
                    com_entrada = long.Parse(puerto.Replace("COM", ""));
                    
                    cont++;
                }

                // With no ports present, com_entrada stays 0, so the port name below becomes
                // "COM0". Opening it then fails and the catch exits.
                Console.WriteLine(com_entrada);
            }
            
            // cont is 0 when the port came from the arguments; it is 1 only when detection found
            // exactly one port.
            if (cont == 1)
            {
                Console.WriteLine(com_entrada.ToString());
            }

            //*******************
            //Abrimos puerto serial
            //*******************
            SerialPort Porta = new SerialPort("COM" + com_entrada);

            // The link runs at 115200 baud, 8 data bits, even parity, one stop bit, with RTS/CTS
            // flow control and DTR raised.
            Porta.BaudRate = 115200;
            Porta.Parity = Parity.Even;
            Porta.StopBits = StopBits.One;
            Porta.DataBits = 8;
            Porta.Handshake = Handshake.RequestToSend;
            Porta.RtsEnable = true;
            Porta.DtrEnable = true;

            // The handler is attached before Open so that no reply is missed. SerialPort raises
            // DataReceived on a separate thread. That is why Main's Sleep calls further down leave
            // the handler time to log a reply and end the process.
            Porta.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
            
            try
            {
                // A missing, busy or invalid port throws here; the catch logs and exits with code
                // 1.
                Porta.Open();
            }
            catch (Exception) {
                Console.WriteLine("Falla en el puerto o inexistente");
                System.IO.File.AppendAllText(arclog, date + " " + time + " Falla en el puerto o inexistente " + '\r');
                System.Environment.Exit(1);
            }

            // Drops any bytes left in the driver buffers, so the handler only sees replies to the
            // frame sent in this run.
            Porta.DiscardOutBuffer();
            Porta.DiscardInBuffer();

            int y = 0;
            // If motivo matches none of the branches below, for example the protocol command with
            // a valid token, these 20 zero bytes are what Porta.Write sends. The branches are
            // separate ifs rather than else-ifs, so if two configured names are equal, the last
            // matching branch sets the frame.
            byte[] x = new byte[20];

            // How long Main waits for replies after sending, in milliseconds; only var_comando1
            // sets it again, to the same value.
            int delay = 5000;    //Espera maxima en milisegundos pare recibir la proxima tarjeta

            //Retorna en contador
            if (motivo == var_comando1)
            {
                // Builds a 20-byte frame by advancing y after each byte. y ends at 20, equal to
                // x.Length, and is printed as a length check.
                y = 0;
                x = new byte[20];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x0E;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x33;
                y = y + 1;
                x[y] = 0x32;
                y = y + 1;
                x[y] = 0x34;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0xC4;
                y = y + 1;
                x[y] = 0x2D;

                y = y + 1;
                x[y] = 0x06;

                y = y + 1;
                Console.WriteLine(y);

                // Same value as the default above, so this command waits as long as the others.
                delay = 5000;
            }

            if (motivo == var_comando2)
            {
                // The 8-byte frames below follow the same pattern. The array is sized to the frame
                // and y ends at 8, matching x.Length.
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x32;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x90;
                y = y + 1;
                x[y] = 0x79;
                y = y + 1;

                Console.WriteLine(y);
            }

            if (motivo == var_comando3)
            {
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x33;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0xA3;
                y = y + 1;
                x[y] = 0x48;
                y = y + 1;

                Console.WriteLine(y);
            }

            if (motivo == var_comando5)
            {
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x31;
                y = y + 1;
                x[y] = 0x31;
                y = y + 1;
                x[y] = 0xD5;
                y = y + 1;
                x[y] = 0x0B;
                y = y + 1;

                Console.WriteLine(y);
            }
            if (motivo == var_comando6)
            {
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x31;
                y = y + 1;
                x[y] = 0x33;
                y = y + 1;
                x[y] = 0xF5;
                y = y + 1;
                x[y] = 0x49;
                y = y + 1;

                Console.WriteLine(y);
            }
            if (motivo == var_comando7)
            {
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x34;
                y = y + 1;
                x[y] = 0x37;
                y = y + 1;
                x[y] = 0x4A;
                y = y + 1;
                x[y] = 0x38;
                y = y + 1;

                Console.WriteLine(y);
            }

            if (motivo == var_comando4)
            {
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x34;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x3A;
                y = y + 1;
                x[y] = 0xDF;
                y = y + 1;

                Console.WriteLine(y);
            }

            // var_codAl with "a" appended has its own frame, distinct from the var_codAl branch
            // below; the validation loop lets it through explicitly.
            if (motivo == var_codAl + "a")
            {
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x58;
                y = y + 1;
                x[y] = 0x31;
                y = y + 1;
                x[y] = 0x64;
                y = y + 1;
                x[y] = 0xB9;
                y = y + 1;

                Console.WriteLine(y);
            }
            if (motivo == var_codAl)
            {
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x33;
                y = y + 1;
                x[y] = 0x31;
                y = y + 1;
                x[y] = 0xB3;
                y = y + 1;
                x[y] = 0x69;
                y = y + 1;

                Console.WriteLine(y);
            }
            if (motivo == var_codAl2)
            {
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x36;
                y = y + 1;
                x[y] = 0x31;
                y = y + 1;
                x[y] = 0x4C;
                y = y + 1;
                x[y] = 0x9C;
                y = y + 1;

                Console.WriteLine(y);
            }

            if (motivo == var_codAl3)
            {
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x32;
                y = y + 1;
                x[y] = 0x32;
                y = y + 1;
                x[y] = 0xB0;
                y = y + 1;
                x[y] = 0x3B;
                y = y + 1;

                Console.WriteLine(y);
            }

            if (motivo == var_comando1_A)
            {
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x40;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0xFE;
                y = y + 1;
                x[y] = 0x42;
                y = y + 1;

                Console.WriteLine(y);
            }
            if (motivo == var_comando1_T)
            {
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x40;
                y = y + 1;
                x[y] = 0x32;
                y = y + 1;
                x[y] = 0xDE;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;

                Console.WriteLine(y);
            }

            // Sends the whole array. x.Length is used rather than y, so the array size alone
            // defines how many bytes go out.
            Porta.Write(x, 0, x.Length);
            // var_comando2 runs a fixed sequence. It sends the same 8-byte frame twice more at
            // 20-second intervals, then a two-byte frame, waits 2 seconds, closes the port, logs
            // text 42 and exits, about 62 seconds in all. DataReceivedHandler can end the process
            // earlier if a reply matches one of its patterns.
            if (motivo == var_comando2)
            {
                // Logged before the waits, so this entry exists even if the handler exits during
                // them.
                System.IO.File.AppendAllText(arclog, date + " " + time + " Consulta:" + motivo + "\r");
                
                Thread.Sleep(20000);
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x32;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x90;
                y = y + 1;
                x[y] = 0x79;
                y = y + 1;

                Porta.Write(x, 0, x.Length);

                Thread.Sleep(20000);
                y = 0;
                x = new byte[8];
                x[y] = 0xF2;
                y = y + 1;
                x[y] = 0x00;
                y = y + 1;
                x[y] = 0x03;
                y = y + 1;
                x[y] = 0x43;
                y = y + 1;
                x[y] = 0x32;
                y = y + 1;
                x[y] = 0x30;
                y = y + 1;
                x[y] = 0x90;
                y = y + 1;
                x[y] = 0x79;
                y = y + 1;

                Console.WriteLine(y);
                Porta.Write(x, 0, x.Length);
                Thread.Sleep(20000);


                y = 0;
                x = new byte[2];
                x[y] = 0x10;
                y = y + 1;
                x[y] = 0x04;
                y = y + 1;
                Porta.Write(x, 0, x.Length);
                Console.WriteLine("Fin de espera");
                System.Threading.Thread.Sleep(2000);
                // The port is closed before the final log entry is written.
                Porta.Close();
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[42] + " " + '\r');

                System.Environment.Exit(1);
            }

            // Every other command logs its request once the frame has been written.
            System.IO.File.AppendAllText(arclog, date + " " + time + " Consulta:" + motivo + "\r");
            

            Console.WriteLine("Presiona una tecla para continuar...");
            Console.WriteLine();
            Console.WriteLine("Presione una tecla durante los proximos 3 segundos...");
            // Main sleeps delay milliseconds, 5000, while DataReceivedHandler processes replies. A
            // recognised reply exits the process during this wait. Console.KeyAvailable is checked
            // only once, after the sleep, so a key pressed at any moment of the wait counts.
            Thread.Sleep(delay);
           
            if (Console.KeyAvailable)
            {
                Console.WriteLine("tecla presionada");
            }
            else
            {
                Console.WriteLine("Tiempo terminado");
                // Reached only when no reply ended the process and no key was pressed. With a key
                // pressed, nothing is logged for the reply.
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:ESTADO NO REGISTRADO" + '\r');
            }
            

            // Normal end of Main, returning rather than calling Environment.Exit(1) as the other
            // exits shown do.
            Porta.Close();

        }


        /// <summary>
        /// Runs on the serial event thread for each batch of incoming bytes. It appends the text
        /// from ReadExisting to respuesta and then tests the whole buffer against a fixed list of
        /// substrings, in order. The first hit appends "RESPUESTA:" plus the mapped mensajes.txt
        /// entry to today's log and exits with code 1. With no hit, it returns and the next batch
        /// rescans the larger buffer.
        /// </summary>
        private static void DataReceivedHandler(
                        object sender,
                        SerialDataReceivedEventArgs e)
        {
            

            SerialPort sp = (SerialPort)sender;
            // ReadExisting returns everything buffered so far, decoded with the port's Encoding,
            // which is ASCII unless set.
            string indata = sp.ReadExisting();
            Console.Write(indata);
            respuesta = respuesta + indata;

            // Taken fresh at each event, unlike Main's start-time stamps, so response entries show
            // when the reply arrived.
            string time = System.DateTime.Now.ToString("HH:mm:ss");
            string date = System.DateTime.Now.ToString("dd/MM/yy");
            string dateformato = System.DateTime.Now.ToString("dd-MM-yy");
            string arclog = "log " + dateformato + ".txt";
            
            Console.WriteLine(respuesta);


            //**************************
            //              RESPUESTA
            //**************************
            string busqueda = "P0000";
            
            // The tests use Contains on the accumulated buffer and stop at the first hit, so the
            // order of the checks decides the result when the buffer holds several patterns.
            // Example: a buffer containing both "P0000" and "P3001" logs text 1, never text 3.
            Boolean found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[1] + " " + '\r');
                System.Environment.Exit(1);
            }

            busqueda = "P0001";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[2] + " " + '\r');
                System.Environment.Exit(1);
            }

            busqueda = "P3001";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[3] + " " + '\r');
                System.Environment.Exit(1);
            }

            busqueda = "N3002";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[4] + " " + '\r');
                System.Environment.Exit(1);
            }

            busqueda = "N3005";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[5] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N30B0";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[40] + " " + '\r');
                System.Environment.Exit(1);
            }

            // The mapping to mensajes.txt entries is not sequential. "P1101`P" logs text 8 while
            // "P1101`X" logs text 7, and several patterns use entries above 39.
            busqueda = "P1100`@";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[6] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1101`P";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[8] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1101`X";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[7] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1102`A";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[9] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1102`Q";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[10] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1102`D";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[43] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1102`T";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[41] + " " + '\r');
                System.Environment.Exit(1);
            }


            busqueda = "P1100p";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[45] + " " + '\r');
                System.Environment.Exit(1);
            }

            busqueda = "P1102p";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[46] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1101p";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[48] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1300";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[11] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1301`@P";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[12] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1301`@X";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[13] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1302`@A";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[16] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1302`@T";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[44] + " " + '\r');
                System.Environment.Exit(1);
            }
            // "P1302`@D" is tested before "P1302`DD", and the two patterns differ at the second
            // character after the backquote.
            busqueda = "P1302`@D";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[14] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1302`DD";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[15] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1302`DT";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[18] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1302`@Q";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[17] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P1302p";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[47] + " " + '\r');
                System.Environment.Exit(1);
            }

            busqueda = "P1301p";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[49] + " " + '\r');
                System.Environment.Exit(1);
            }


            busqueda = "P4700";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[19] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P4701";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[20] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P4702";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[21] + " " + '\r');
                System.Environment.Exit(1);
            }
            // "N47B0" logs the same text 21 as "P4702".
            busqueda = "N47B0";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[21] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P2002";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[22] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N2002";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[23] + " " + '\r');
                System.Environment.Exit(1);
            }
            // "N20B0" logs the same text 23 as "N2002".
            busqueda = "N20B0";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[23] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P4002`";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[24] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N4002o";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[25] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P3100";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[26] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N3102";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[27] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N3105";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[28] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P2202";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[29] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N2202`@";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[30] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N2202&";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[31] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N22A0";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[32] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P@002";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[33] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N@002";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[34] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "P@202";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[35] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N@202";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[36] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N6105";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[37] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N6124";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[38] + " " + '\r');
                System.Environment.Exit(1);
            }
            busqueda = "N6102?";
            found = respuesta.Contains(busqueda);

            if (found)
            {
                System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + var_mensaje[39] + " " + '\r');
                System.Environment.Exit(1);
            }
            //Enviara el reporte siempre y cuando haya un reporte correcto
            busqueda = "P6102";
            // A barcode reply is only parsed when the buffer contains "P6102", a '^' and a 'B'
            // somewhere. The exact positions are checked below.
            Boolean found2 = respuesta.Contains(busqueda);
            busqueda = "^";
            Boolean found3 = respuesta.Contains(busqueda);
            busqueda = "B";
            Boolean found4 = respuesta.Contains(busqueda);

            if (found2 && found3 && found4)
            {
                int index;
                string letralocalizarbarcode = "";
                string letralocalizarbarcode2 = "";
                index = respuesta.IndexOf("P6102");

                // The layout expected is "P6102", one character, 'B', 16 barcode characters, then
                // '^'. Example: with "P6102" at index 10, the buffer needs at least 34 characters.
                // 'B' must be at 16, the barcode occupies 17 through 32, and '^' must be at 33. If
                // the reply is still incomplete, the check fails and a later event retries with
                // more data.
                if (respuesta.Length >= index + 5 + 2 + 16 + 1)
                {

                    letralocalizarbarcode = respuesta.Substring(index + 5 + 2 + 16, 1);
                    letralocalizarbarcode2 = respuesta.Substring(index + 6, 1);

                    if (index != -1 && letralocalizarbarcode == "^" && (letralocalizarbarcode2 == "B"))
                    {
                        // The 16 characters between the 'B' and the '^'; they are logged raw
                        // rather than through a mensajes.txt entry.
                        string barcode = respuesta.Substring(index + 5 + 2, 16);
                        System.IO.File.AppendAllText(arclog, date + " " + time + " RESPUESTA:" + barcode + '\r');
                        System.Environment.Exit(1);
                    }
                }
            }

            
        }

        static void print(string data)
        {
            Console.WriteLine(data);
        }

        /// <summary>
        /// The token is EasyMD5.Hash applied twice to the processor id, keeping the 12 characters
        /// that start at index 1, so the hash text must be at least 13 characters long. Main
        /// compares it with the first argument by exact string equality.
        /// </summary>
        static private string obtenerToken(string serialHD)
        {
            string md5 = EasyMD5.Hash(serialHD);
            md5 = EasyMD5.Hash(md5);
            md5 = md5.Substring(1, 12);

            return md5;
        }

        
        

    }
}
