/*
 * Builds a string of the requested length from uppercase letters and digits, picking each
 * character at random from the 36. A length of 0 gives an empty string, and a negative length
 * makes Enumerable.Range throw.
 */
using System;
using System.Linq;

namespace ElleLia
{
    public class GenerateRandomString
    {
        public string Execute(int length)
        {
            var random = new Random();
            string[] chars = {
                "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z",
                "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

            return Enumerable.Range(0, length)
                .Select(_ => chars[random.Next(0, chars.Length)])
                .Aggregate("", (acc, cur) => acc + cur);
        }
    }

}
