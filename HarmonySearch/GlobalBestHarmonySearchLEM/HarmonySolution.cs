/*
 * Builds one new harmony per call for the rule-guided search and then evaluates it. For each
 * dimension, the value either comes from a random stored harmony, which may then be replaced by a
 * random dimension of the best harmony, or is sampled inside a learned rule's range, or is drawn
 * uniformly over the bounds. Optional arguments set the rule rate written to Constants.Rcr and the
 * pitch adjusting rate, whose schedules are defined here. ToString appends the memory state of
 * each iteration to an XML file in the save directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonySearch.HarmonyFamily;
using prism;
using Funciones;

namespace HarmonySearch.GlobalBestHarmonySearchLEM
{
    internal class HarmonySolution : HarmonyFamily.HarmonySolutionArray
    {
        /// <summary>
        /// Decay constant ln(1/9) / Ni, so FuncionExponencial shrinks by a factor of 9 over the
        /// run; with Ni = 50000 it is about -0.0000439.
        /// </summary>
        private readonly double _c = Math.Log(0.1/0.9) / Constants.Ni;

        public override void Improvise(HarmonySolutionArray[] memoriaArmonica, int ciclo, List<Rule> reglas, Function function, params object[] args)
        {
            ImproviseHarmony(memoriaArmonica, ciclo, reglas, args);

            EvaluateFunction(function);
        }

        private void ImproviseHarmony(HarmonySolutionArray[] memoriaArmonica, int ciclo, List<Rule> reglas, params object[] args)
        {
            var bestPosition = BestPosition(memoriaArmonica);
            var par = 0.0;
            var res = 0.0;
            // args[0] is either a number used as the rule rate or a schedule name; if it is null,
            // res stays 0 and Rcr becomes 0, which effectively turns off the rule branch below.
            if (args.Count() != 0)
            {
                if (args[0] != null)
                {
                    if (!double.TryParse(args[0].ToString(), out res))
                    {
                        res = ParseHglsfunction(args[0].ToString(), ciclo);
                    }
                }

                // A non-null args[1] that is true selects the fixed Par; false or null leaves par
                // at 0, so no pitch adjustment happens; with no args[1] at all, the ParGn schedule
                // is used.
                if (args.Count() > 1)
                {
                    if (args[1] != null)
                    {
                        if((bool)args[1]) 
                            par = Constants.Par;
                    }
                }
                else
                {
                    par = ParGn(ciclo);
                }
                // Rcr is shared static state, so this rate stays in effect for later calls.
                Constants.Rcr = res;
            }
            else
            {
                par = ParGn(ciclo);
            }

           for (var i = 0; i < Constants.NumberOfDimensions; i++)
            {
                var d = Constants.Rand.NextDouble();
                if (d <= Constants.Hmcr) 
                {
                    var rand = Constants.Rand.Next() % Constants.Hms;
                    Variables[i] = memoriaArmonica[rand].GetVariables(i);

                    // Fires with probability par: the fixed Par or the ParGn schedule.
                    if (Constants.Rand.NextDouble() <= par)
                    {
                        // The replacement comes from a randomly chosen dimension of the best
                        // harmony, not necessarily dimension i, and is then clamped to the bounds.
                        Variables[i] = memoriaArmonica[bestPosition].GetVariables(Constants.Rand.Next(0, Constants.NumberOfDimensions));
                        if (Variables[i] < Constants.LimiteInferior) Variables[i] = Constants.LimiteInferior;
                        if (Variables[i] > Constants.LimiteSuperior) Variables[i] = Constants.LimiteSuperior;
                    }
                }
                else
                {
                    var rand = Constants.Rand.NextDouble();
                    // Taken with probability Rcr; the rule is the one found for a randomly chosen
                    // dimension, and the value is uniform between that rule's minimum and maximum.
                    if(rand <= Constants.Rcr)
                        Variables[i] = GenerarConReglas(EncuentraPosicionReal(reglas, Constants.Rand.Next(0, Constants.NumberOfDimensions)));
                    else 
                        OneDimensionRandomlyGenerated(i);
                }
            }
        }

        private double ParseHglsfunction(string nombreFuncion, int ciclo)
        {
            // Any name other than the two checked falls back to the exponential schedule.
            if (nombreFuncion.CompareTo("lineal") == 0)
            {
                return FuncionLineal(ciclo);
            }
            else if (nombreFuncion.CompareTo("linealinversa") == 0)
            {
                return FuncionLinealInversa(ciclo);
            }
            else
                return FuncionExponencial(ciclo);
        }

        public double GenerarConReglas(Rule regla)
        {
            return regla.RuleMinValue
                       + (regla.RuleMaxValue - regla.RuleMinValue) * Constants.Rand.NextDouble();
        }

        public Rule EncuentraPosicionReal(List<Rule> reglas, int posBuscada)
        {
            // Returns the first rule in list order whose original attribute position equals
            // posBuscada, or the type's default when none does.
            return reglas.FirstOrDefault(rul => posBuscada.CompareTo(rul.OriginalPositionOfAttribute) == 0);
        }

        public int BestPosition(HarmonySolutionArray[] memoriaArmonica)
        {
            var best = memoriaArmonica[0].Fitness;
            var bestPosition = 0;

            for (var i = 1; i < Constants.Hms; i++)
            {
                // Lowest fitness wins, and ties keep the earlier index because equal values are
                // skipped.
                if (best <= memoriaArmonica[i].Fitness) continue;
                best = memoriaArmonica[i].Fitness;
                bestPosition = i;
            }
            return bestPosition;
        }

        private static double ParGn(int ciclo)
        {
            // Rises linearly from ParMin to ParMax; with the defaults, cycle 25000 of 50000 gives
            // 0.01 + 0.98 / 50000 * 25000 = 0.5.
            return Constants.ParMin + (Constants.ParMax - Constants.ParMin)/Constants.Ni*ciclo;
        }

        private static double FuncionLinealInversa(int ciclo)
        {
            // Falls from 0.9 at cycle 0 to 0.1 at cycle Ni; at cycle 25000 of 50000 it gives 0.8 *
            // 0.5 + 0.1 = 0.5.
            return (0.8*(Constants.Ni - ciclo))/Constants.Ni + 0.1;
        }

        private static double FuncionLineal(int ciclo)
        {
            // The cast avoids integer division; the value rises from 0.1 at cycle 0 to 0.9 at
            // cycle Ni.
            return (0.8*((double) ciclo/Constants.Ni)) + 0.1;
        }

        private double FuncionExponencial(int ciclo)
        {
            // Starts near BwMax and reaches BwMax / 9 when ciclo + 1 equals Ni; BwMax defaults to
            // 1 / (20 * 60) = 1 / 1200.
            return Constants.BwMax*Math.Exp(_c*(ciclo + 1));
        }

        public override string ToString(int ciclo, HarmonySolutionArray[] memoriaArmonica, Function function)
        {
            // The first call creates the file with a root element named after the function, with
            // spaces replaced by underscores because XML names cannot contain them, holding one
            // iteration element with every stored harmony.
            if (!System.IO.File.Exists(Constants.SaveDirectory + "\\GHSLEMPrueba.xml"))
            {
                var textWriter = new System.Xml.XmlTextWriter(Constants.SaveDirectory + "\\GHSLEMPrueba.xml",
                                                            System.Text.Encoding.UTF8);
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement(function.FunctionName.Replace(" ", "_"));
                
                textWriter.WriteStartElement("iteracion");
                textWriter.WriteStartAttribute("iteracionValue");
                textWriter.WriteString(ciclo.ToString());
                textWriter.WriteEndAttribute();

                var contHarmony = 1;
                foreach (var solutionArray in memoriaArmonica)
                {
                    WriteVector(textWriter, contHarmony,solutionArray);
                    contHarmony++;
                }
                
                textWriter.WriteEndElement();
                textWriter.WriteEndElement();
                textWriter.WriteEndDocument();

                textWriter.Flush();
                textWriter.Close();
            }
            else
            {
                var document = new System.Xml.XmlDocument();
                document.XmlResolver = null;
                document.Load(Constants.SaveDirectory + "\\GHSLEMPrueba.xml");
                var iteracion = document.CreateElement("iteracion");
                var iteracionAtributo = document.CreateAttribute("iteracionValue");
                iteracionAtributo.Value = ciclo.ToString();
                iteracion.Attributes.Append(iteracionAtributo);
                document.DocumentElement?.AppendChild(iteracion);
                // Later calls append only the first five stored harmonies, each with dimensions 0
                // and 1 and its fitness.
                for (var i = 1; i <= 5; i++)
                {
                    var vector = document.CreateElement("vector");
                    var vectorAtributo = document.CreateAttribute("vectorValue");
                    vectorAtributo.Value = i.ToString();
                    vector.Attributes.Append(vectorAtributo);
                    iteracion.AppendChild(vector);
                    var x = document.CreateElement("xValue");
                    x.InnerText = memoriaArmonica[i - 1].GetVariables(0).ToString();
                    vector.AppendChild(x);
                    var y = document.CreateElement("yValue");
                    y.InnerText = memoriaArmonica[i - 1].GetVariables(1).ToString();
                    vector.AppendChild(y);
                    var fitness = document.CreateElement("fitnessValue");
                    fitness.InnerText = memoriaArmonica[i - 1].Fitness.ToString();
                    vector.AppendChild(fitness);
                }
                try
                {
                    document.Save(Constants.SaveDirectory + "\\GHSLEMPrueba.xml");
                }
                catch (Exception e)
                {
                    throw new System.IO.IOException("Ocurrio un error", e);
                }
            }

            // This fixed text is what Run concatenates in debug mode; the data itself goes to the
            // XML file.
            return "working progress";
        }
    }
}
