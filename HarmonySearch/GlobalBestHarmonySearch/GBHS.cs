/*
 * Runs a harmony search over a memory supplied by the caller. Each of Ni iterations improvises one
 * new harmony through the iteration-aware Improvise overload, then UpdateHm swaps it in for the
 * worst stored harmony when it is better, and the best fitness is recorded. The fitness trace is
 * written as a CSV under a folder named after the function, and the final best fitness is returned
 * as text.
 */
using System.IO;
using Funciones;
using HarmonySearch.HarmonyFamily;
using System.Text;

namespace HarmonySearch.GlobalBestHarmonySearch
{
    public class GBHS : HarmonyFamily.HarmonyFamily
    {
        public override string Run(bool debug, Function nombreFuncion, HarmonySolutionArray[] harmonySolutionArray, params object[] args)
        {
            string result = "";

            Hm = harmonySolutionArray;

            var ghs = new StringBuilder();
            // The first CSV line is the starting best fitness, so the file ends up with Ni + 1
            // values.
            ghs.AppendLine(Hm[BestPosition()].Fitness.ToString());

            NewHarmony = new HarmonySolution();
            Directory.CreateDirectory(Constants.SaveDirectory + @"\" + nombreFuncion);

            if (File.Exists(Constants.SaveDirectory + @"\" + nombreFuncion + @"\" + "GHSPrueba.csv"))
                File.Delete(Constants.SaveDirectory + @"\" + nombreFuncion + @"\" + "GHSPrueba.csv");

            if (debug)
            {
                // ./Desktop/PruebasGraficos
                Directory.CreateDirectory(Constants.SaveDirectory);

                // Removing the old XML lets the first debug ToString call start a fresh file.
                if (File.Exists(Constants.SaveDirectory + @"\GHSPrueba.xml"))
                {
                    File.Delete(Constants.SaveDirectory + @"\GHSPrueba.xml");
                }
            }

            for (var i = 1; i <= Constants.Ni; i++)
            {
                NewHarmony.Improvise(Hm, i, nombreFuncion);

                UpdateHm();
                if (debug)
                {
                    result += NewHarmony.ToString(i, Hm, nombreFuncion);
                }
                ghs.AppendLine(Hm[BestPosition()].Fitness.ToString());
            }

            var csv = new StreamWriter(Constants.SaveDirectory + @"\" + nombreFuncion + @"\" + "GHSPrueba.csv");
            csv.Write(ghs);
            csv.Flush();
            csv.Close();
            // Any debug text collected in the loop is replaced here, so the caller gets only the
            // best fitness.
            result = Hm[BestPosition()].Fitness.ToString();
            return result;
        }

        public override void InitializeHarmonyMemory(Function function)
        {
            for (var i = 0; i < Constants.Hms; i++)
            {
                Hm[i] = new HarmonySolution();
                Hm[i].AllDimensionsRandomlyGenerated(function);
            }
        }

    }
}
