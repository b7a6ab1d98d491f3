/*
 * Converts non-negative integers to and from digit strings in a given base, using 0-9 and then
 * letters from 'A' for digit values 10 and up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELVITO.Library.Common
{
    public static class NumericalSystemConverter
    {
        public static string FromDecimal(int decimalNumber, int numericalSystem)
        {
            Stack<char> digits = new Stack<char>();
            // Zero or negative input skips the loop and returns an empty string, and the stack
            // yields the digits most significant first.
            while (decimalNumber > 0)
            {
                int remainder = decimalNumber % numericalSystem;
                digits.Push(remainder > 9 ? Convert.ToChar(remainder + 55) : remainder.ToString()[0]);
                decimalNumber = (decimalNumber - remainder) / numericalSystem;
            }
            return new String(digits.ToArray());
        }

        public static int ToDecimal(string number, int numericalSystem)
        {
            Func<char, int> value = i => { try { return int.Parse(i.ToString()); } catch { return (int)(i) - 55; } };
            var result = 0;
            var rest = number.Substring(0, number.Length - 1);
            for (int i = 0; i < rest.Length; i++)
            {
                var digit = rest[i];
                // Each digit except the last is added and then multiplied by the base, so "1Z" in
                // base 36 gives (0+1)*36 = 36, plus 35 for 'Z', which is 71; an empty string
                // throws in Substring.
                result = (result + value(digit)) * numericalSystem;
            }
            return result + value(number[number.Length - 1]);
        }
    }
}
