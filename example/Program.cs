/*
 * Runs one harmony search variant, chosen by the first command-line argument, on a two-dimensional
 * sphere function and prints the best fitness, every memory row and the output folder. Optional
 * arguments set the iteration count, turn on debug output and forward extra values to Run. The
 * order of calls matters: Constants are set, then the memory array is sized and filled, and only
 * then is Run called. An unknown or missing algorithm name prints usage and exits with code 1.
 */
using System;
using System.Linq;
using Funciones;
using HarmonySearch.HarmonyFamily;

namespace Example
{
    /// <summary>
    /// Sphere function, the sum of squares over [-5, 5]; its minimum 0 lies at the origin.
    /// </summary>
    public class Sphere : Function
    {
        public Sphere()
        {
            FunctionName = "Sphere";
            FunctionMinDefaultRange = -5;
            FunctionMaxDefaultRange = 5;
        }

        public override double ValueFunction(double[] variables)
        {
            return variables.Sum(x => x * x);
        }
    }

    /// <summary>
    /// Usage: example hs|ihs|gbhs|gbhslem [Ni [debug [Rcr|lineal|linealinversa|other [true|false]]]]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            HarmonySearch.HarmonyFamily.HarmonyFamily algoritmo;
            // With no arguments the switch sees the empty string, so it falls to the usage message
            // instead of indexing past the array.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "hs": algoritmo = new HarmonySearch.HarmonySearch.Hs(); break;
                case "ihs": algoritmo = new HarmonySearch.ImprovedHarmonySearch.IHS(); break;
                case "gbhs": algoritmo = new HarmonySearch.GlobalBestHarmonySearch.GBHS(); break;
                case "gbhslem": algoritmo = new HarmonySearch.GlobalBestHarmonySearchLEM.Gbhslem(); break;
                default:
                    Console.Error.WriteLine("usage: example hs|ihs|gbhs|gbhslem [Ni [debug [Rcr|lineal|linealinversa|other [true|false]]]]");
                    return 1;
            }
            // int.Parse throws on a non-numeric count, so a bad second argument ends the program
            // with an exception, not the usage text.
            if (args.Length > 1) Constants.Ni = int.Parse(args[1]);
            // Any third argument other than "debug" leaves debug off, but it still has to be
            // present as a placeholder for the extra arguments to reach position 3.
            var debug = args.Length > 2 && args[2] == "debug";
            // Gbhslem reads args[0] as an Rcr number or schedule name and args[1] as fixed Par.
            var extra = args.Skip(3).Select((a, i) => i == 1 ? (object) bool.Parse(a) : a).ToArray();

            var function = new Sphere();
            // The dimension count is set before the memory is filled, because
            // InitializeHarmonyMemory reads it from Constants.
            Constants.NumberOfDimensions = 2;
            // The array is sized from Constants.Hms before initialization, which fills this array;
            // the test helper uses the same order.
            algoritmo.Hm = new HarmonySolutionArray[Constants.Hms];
            algoritmo.InitializeHarmonyMemory(function);
            var best = algoritmo.Run(debug, function, algoritmo.Hm, extra);

            Console.WriteLine("Best fitness: " + best);
            foreach (var solution in algoritmo.Hm)
                Console.WriteLine(solution);
            Console.WriteLine("Output folder: " + Constants.SaveDirectory);
            return 0;
        }
    }
}
