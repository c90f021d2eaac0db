/*
 * Builds a string of the requested length, picking each character at random from the fixed list; a
 * length of 0 gives an empty string.
 */
using System;

namespace ElleLia 
{
    public class GenerateRandomString 
    {
        public string Execute(int length)
        {
            var chars = "0123456789abcdefghijklmnopqrstuvxzwyw";
            var stringChars = new char[length];
            var random = new Random();

            for (int i = 0; i < stringChars.Length; i++)
            {
                stringChars[i] = chars[random.Next(chars.Length)];
            }

            return new String(stringChars);
        }
    }
}
