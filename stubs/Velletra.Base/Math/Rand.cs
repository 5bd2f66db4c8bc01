// Part of the stand-in for the absent Velletra.Base library.
using System;

namespace Velletra.Base.Math
{
    /// <summary>
    /// Random helpers.
    /// </summary>
    public static class Rand
    {
        private const string Characters = "abcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>A string of the given length of random lower-case letters and digits.</summary>
        public static string RandomString(int length)
        {
            var chars = new char[length];
            for (int i = 0; i < length; i++)
                chars[i] = Characters[Random.Shared.Next(Characters.Length)];
            return new string(chars);
        }
    }
}
