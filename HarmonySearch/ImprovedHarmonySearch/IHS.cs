/*
 * Runs the improved harmony search for Ni cycles on one function and records how the best fitness
 * evolves. Run adopts the supplied memory and clears earlier output files. On each cycle it
 * improvises into a single reused HarmonySolution, calls UpdateHm and logs the best fitness; the
 * history goes to a CSV file, and the final best fitness is returned as text.
 * InitializeHarmonyMemory fills the memory with random solutions.
 */
using Funciones;
using HarmonySearch.HarmonyFamily;
using System.IO;
using System.Text;

namespace HarmonySearch.ImprovedHarmonySearch
{
    public class IHS : HarmonyFamily.HarmonyFamily
    {
        public override string Run(bool debug, Function nombreFuncion, HarmonySolutionArray[] harmonySolutionArray, params object[] args)
        {
            var progreso = "";
            Hm = harmonySolutionArray;
            var bestFitnessHistory = new StringBuilder();
            // The history starts with the supplied memory's best fitness, so the CSV ends with Ni
            // + 1 lines.
            bestFitnessHistory.AppendLine(Hm[BestPosition()].Fitness.ToString());
            NewHarmony = new HarmonySolution();
            Directory.CreateDirectory(Constants.SaveDirectory + "\\" + nombreFuncion);
            if (File.Exists(Constants.SaveDirectory + "\\" + nombreFuncion + "\\IHSPrueba.csv"))
                File.Delete(Constants.SaveDirectory + "\\" + nombreFuncion + "\\IHSPrueba.csv");
            if (debug)
            {
                Directory.CreateDirectory(Constants.SaveDirectory);
                // Removing the old log makes this run's first ToString call create a fresh file
                // instead of appending.
                if (File.Exists(Constants.SaveDirectory + "\\IHSPrueba.xml"))
                {
                    File.Delete(Constants.SaveDirectory + "\\IHSPrueba.xml");
                }
            }

            // Cycles run from 1 to Ni, so the last cycle uses the end values of ParGn and BwGn.
            for (var i = 1; i <= Constants.Ni; i++)
            {
                NewHarmony.Improvise(Hm, i, nombreFuncion);
                UpdateHm();
                if (debug)
                {
                    progreso += NewHarmony.ToString(i, Hm, nombreFuncion);
                }
                bestFitnessHistory.AppendLine(Hm[BestPosition()].Fitness.ToString());
            }
            TextWriter tw = new StreamWriter(Constants.SaveDirectory + "\\" + nombreFuncion + "\\IHSPrueba.csv");
            tw.Write(bestFitnessHistory);
            tw.Flush();
            tw.Close();
            progreso = Hm[BestPosition()].Fitness.ToString();
            return progreso;
        }

        public override void InitializeHarmonyMemory(Function function)
        {
            // Hm must already refer to an array with at least Hms slots.
            for (var i = 0; i < Constants.Hms; i++)
            {
                Hm[i] = new HarmonySolution();
                Hm[i].AllDimensionsRandomlyGenerated(function);
            }
        }
    }
}
