/*
 * Runs a harmony search in which new values can be drawn from rules learned from the memory
 * itself. EncontrarReglas runs before the loop and, with probability Rru, after each iteration. It
 * uses ConvertirHm to label the best and worst Hlgs harmonies as positive and negative examples,
 * then asks the LEM learner for rules. The rules go to the Improvise overload along with the
 * caller's extra arguments. UpdateHm maintains the memory, and the best fitness of every iteration
 * goes to a CSV whose last value is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Funciones;
using HarmonySearch.HarmonyFamily;
using prism;

namespace HarmonySearch.GlobalBestHarmonySearchLEM
{
    public class Gbhslem : HarmonyFamily.HarmonyFamily
    {
        public override string Run(bool debug, Function nombreFuncion, HarmonySolutionArray[] harmonySolutionArray, params object[] args)
        {
            string result = "";

            Hm = harmonySolutionArray;

            var ghs = new StringBuilder();

            ghs.AppendLine(Hm[BestPosition()].Fitness.ToString());

            NewHarmony = new HarmonySolution();

            // Hm must be assigned before this call because the rules are learned from the current
            // memory; with Hms = 5, Hlgs = 5 / 2 = 2 rows per class.
            var reglas = EncontrarReglas(Constants.Hlgs);
            var ciclo = 1;

            Directory.CreateDirectory(Constants.SaveDirectory+@"\"+nombreFuncion);

            // An old CSV is deleted first, so a run that fails before the write leaves no stale
            // results behind.
            if (File.Exists(Constants.SaveDirectory + @"\"+nombreFuncion + @"\" 
                + "GHSLEMPrueba.csv"))
            {
                File.Delete(Constants.SaveDirectory + @"\" + nombreFuncion + @"\" 
                    + "GHSLEMPrueba.csv");
            }

            if (debug)
            {
                // ./Desktop/PruebasGraficos
                Directory.CreateDirectory(Constants.SaveDirectory);

                if(File.Exists(Constants.SaveDirectory+"\\GHSLEMPrueba.xml"))
                {
                    File.Delete(Constants.SaveDirectory + "\\GHSLEMPrueba.xml");
                }
            }
            
            while (ciclo <= Constants.Ni)
            {
                NewHarmony.Improvise(Hm, ciclo,reglas, nombreFuncion, args);

                UpdateHm();
                if (debug)
                {
                     result += NewHarmony.ToString(ciclo, Hm, nombreFuncion);
                }
                ciclo++;
                // The counter is already advanced here; with the default Rru of 0.2 the rules are
                // relearned after about one iteration in five.
                double random = Constants.Rand.NextDouble();

                if (random <= Constants.Rru) // Si es true, hace el seeding
                {
                    reglas = EncontrarReglas(Constants.Hlgs);
                }
                ghs.AppendLine(Hm[BestPosition()].Fitness.ToString());
            }

            var csv = new StreamWriter(Constants.SaveDirectory + @"\" + nombreFuncion 
                + "\\" + "GHSLEMPrueba.csv");
            csv.Write(ghs);
            csv.Flush();
            csv.Close();

            // Debug text gathered in the loop is discarded here, so only the final best fitness is
            // returned.
            result = Hm[BestPosition()].Fitness.ToString();
            return result;
        }

        /// <summary>
        /// Hm must already hold an array with at least Hms slots; each slot gets a fresh harmony
        /// with every dimension random and its fitness evaluated.
        /// </summary>
        public override void InitializeHarmonyMemory(Function function)
        {
            for (var i = 0; i < Constants.Hms; i++)
            {
                Hm[i] = new HarmonySolution();
                Hm[i].AllDimensionsRandomlyGenerated(function);
            }
        }

        public List<Rule> EncontrarReglas(int tamanoMuestra)
        {
            var lem = new prism.LEM(Constants.LimiteInferior, Constants.LimiteSuperior,Constants.Bw);
            var rules = new List<Rule>();

            // Labelled example rows; the attribute indices 0 to NumberOfDimensions - 1 built below
            // tell the learner which columns to use.
            var tablaInformacionHV = ConvertirHm(Hm, tamanoMuestra, Constants.LimiteInferior,Constants.LimiteSuperior,Constants.Bw);

            var conjuntoAtributos = new List<int>(); 


            for(var i = 0; i < Constants.NumberOfDimensions;i++)
                conjuntoAtributos.Add(i);

            lem.GenerateFullRule(tablaInformacionHV, conjuntoAtributos, rules);

            // Order matters because EncuentraPosicionReal takes the first rule that matches a
            // dimension.
            rules.Sort();

            return rules;
        }

        public List<HV> ConvertirHm(HarmonySolutionArray[] hm, int tamanoMuestra, double limiteInferior, double limiteSuperior, double bw)
        {
            var tablaInformacion = new List<HV>();
            //Omitiendo que el trabajo es de minimizacion

            foreach (var armonia in hm)
            {
                var newHv = new HV();

                foreach (var t in armonia.Variables)
                {
                    newHv.Atributos.Add(t);
                }
                // Fitness is appended as the last attribute only while the rows are sorted, and is
                // removed right after, leaving rows of variables alone.
                newHv.Atributos.Add(armonia.Fitness);
                tablaInformacion.Add(newHv);
            }
            tablaInformacion.Sort();
            foreach (var hv in tablaInformacion)
            {
                hv.Atributos.RemoveAt(hv.Atributos.Count-1);//quita el fitness
            }

            //Copia seleccion donde si el valor si cumple la condicion es clase positiva si no cumple será clase negativa
            var listaMejorVector = new List<HV>();
            // The first tamanoMuestra sorted rows become class 1 and the last tamanoMuestra rows
            // class 0; with five rows and a sample of 2, rows 0 and 1 are positive, rows 3 and 4
            // negative, and row 2 is left out.
            for (var i = 0; i < tamanoMuestra; i++)
            {
                var newHv = new HV
                {
                    Atributos = tablaInformacion[i].Atributos,
                    Fitness = 1
                };
                listaMejorVector.Add(newHv);
            }


            for (var i = tablaInformacion.Count - tamanoMuestra; i < tablaInformacion.Count; i++)
            {
                var newHv = new HV
                {
                    Atributos = tablaInformacion[i].Atributos,
                    Fitness = 0
                };
                listaMejorVector.Add(newHv);
            }
            return listaMejorVector;
        }
    }
}
