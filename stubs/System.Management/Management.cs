//Sustituto de WMI (System.Management de Windows): solo lo que llama Program.cs, y solo la clase Win32_Processor
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Intrinsics.X86;

namespace System.Management
{
    public class ManagementClass
    {
        private string clase;

        public ManagementClass(string path)
        {
            clase = path;
        }

        //Retorna las instancias de la clase; Win32_Processor tiene una con el identificador de este procesador
        public ManagementObjectCollection GetInstances()
        {
            ManagementObjectCollection moc = new ManagementObjectCollection();

            if (clase == "Win32_Processor")
            {
                ManagementObject mo = new ManagementObject();
                mo.propiedades["ProcessorID"] = obtenerProcessorID();
                moc.objetos.Add(mo);
            }

            return moc;
        }

        //En x86 la hoja 1 de CPUID como la escribe Windows (EDX y luego EAX); en Arm el registro MIDR_EL1 que muestra Linux
        static private string obtenerProcessorID()
        {
            if (X86Base.IsSupported)
            {
                (int eax, int ebx, int ecx, int edx) = X86Base.CpuId(1, 0);
                return edx.ToString("X8") + eax.ToString("X8");
            }

            return File.ReadAllText("/sys/devices/system/cpu/cpu0/regs/identification/midr_el1").Trim();
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        internal List<ManagementObject> objetos = new List<ManagementObject>();

        public IEnumerator GetEnumerator()
        {
            return objetos.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        internal Dictionary<string, object> propiedades = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return propiedades[propertyName]; }
        }
    }
}
