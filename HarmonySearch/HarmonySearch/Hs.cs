/*
 * Drives the basic harmony search. Over Ni iterations it improvises one harmony with the
 * HarmonySolution in this namespace, and UpdateHm replaces the worst stored harmony when the new
 * one is better. The best fitness is appended to a trace after every iteration. The trace is saved
 * as HSPrueba.csv under a folder named after the function, and the final best fitness is returned
 * as text.
 */
using System.IO;
using Funciones;
using HarmonySearch.HarmonyFamily;
using System.Text;

namespace HarmonySearch.HarmonySearch
{
    public class Hs : HarmonyFamily.HarmonyFamily
    {
        public override string Run(bool debug, Function nombreFuncion, HarmonySolutionArray[] harmonySolutionArray, params object[] args)
        {
            string result = "";

            Hm = harmonySolutionArray;

            var hs = new StringBuilder();
            // The starting best fitness comes first, so the CSV holds Ni + 1 values.
            hs.AppendLine(Hm[BestPosition()].Fitness.ToString());

            NewHarmony = new HarmonySolution();
            Directory.CreateDirectory(Constants.SaveDirectory + @"\" + nombreFuncion);


            if (File.Exists(Constants.SaveDirectory + @"\" + nombreFuncion + @"\" + "HSPrueba.csv"))
                File.Delete(Constants.SaveDirectory + @"\" + nombreFuncion + @"\" + "HSPrueba.csv");

            if (debug)
            {
                // ./Desktop/PruebasGraficos
                Directory.CreateDirectory(Constants.SaveDirectory);

                // Deleting the old XML makes the first ToString call start a new file.
                if (File.Exists(Constants.SaveDirectory + @"\HSPrueba.xml"))
                {
                    File.Delete(Constants.SaveDirectory + @"\HSPrueba.xml");
                }
            }

            for (var i = 1; i <= Constants.Ni; i++)
            {
                NewHarmony.Improvise(Hm, nombreFuncion);

                UpdateHm();
                if (debug)
                {
                    result += NewHarmony.ToString(i, Hm, nombreFuncion);
                }
                hs.AppendLine(Hm[BestPosition()].Fitness.ToString());
            }

            var csv = new StreamWriter(Constants.SaveDirectory + @"\" + nombreFuncion + @"\" + "HSPrueba.csv");
            csv.Write(hs);
            csv.Flush();
            csv.Close();
            // Debug text collected above is replaced, so the caller receives only the best
            // fitness.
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
