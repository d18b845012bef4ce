using System;
using System.Security.Cryptography;

namespace CleanupAssistantClasses.Common
{
    /// <summary>
    /// Random text of letters and digits only, so the result is also a valid file or folder name.
    /// </summary>
    public static class RandomPassword
    {
        private const string Tekens = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        public static string Generate(int Lengte)
        {
            return Generate(Lengte, Lengte);
        }

        public static string Generate(int Min_Lengte, int Max_Lengte)
        {
            RNGCryptoServiceProvider Rng = new RNGCryptoServiceProvider();
            byte[] Willekeurig = new byte[4];
            Rng.GetBytes(Willekeurig);
            // a length between the two, both included
            int Lengte = Min_Lengte + (int)(BitConverter.ToUInt32(Willekeurig, 0) % (uint)(Max_Lengte - Min_Lengte + 1));

            byte[] Letters = new byte[Lengte];
            Rng.GetBytes(Letters);
            char[] Result = new char[Lengte];
            for (int i = 0; i < Lengte; i++)
            {
                Result[i] = Tekens[Letters[i] % Tekens.Length];
            }
            Rng.Dispose();
            return new string(Result);
        }
    }
}
