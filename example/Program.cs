using System;
using System.Collections.Generic;
using JsonServiceParser;

namespace Example
{
    /// <summary>
    /// Prints the flattened pairs of a service URL (with an optional time out in milliseconds),
    /// or, given no argument, of the JSON read from standard input.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            IDictionary<string, string> result;
            if (args.Length == 0)
            {
                // Standard input is read to its end before parsing.
                result = ServiceResult.PostData(Console.In.ReadToEnd());
            }
            else if (args.Length == 1)
            {
                result = ServiceResult.GetData(args[0]);
            }
            else
            {
                // Arguments past the second are ignored, and int.Parse throws on a time out that
                // is not a whole number.
                result = ServiceResult.GetData(args[0], int.Parse(args[1]));
            }
            foreach (KeyValuePair<string, string> pair in result)
            {
                Console.WriteLine(pair.Key + " = " + pair.Value);
            }
        }
    }
}
