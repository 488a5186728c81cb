using System;
using System.Security.Cryptography;
using System.Text;

namespace dispensa
{
    class EasyMD5
    {
        //Retorna el MD5 del texto (bytes UTF-8) en 32 digitos hexadecimales en minusculas
        static public string Hash(string texto)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(texto));

            return Convert.ToHexString(hash).ToLower();
        }
    }
}
