/*
 * Builds new candidates for a global-best style harmony search and logs the harmony memory to an
 * XML file. Improvise fills each dimension in one of three ways: from a random memory member, from
 * a randomly chosen dimension of the lowest-fitness member, or with a fresh random value. It then
 * evaluates the result against the given function. The pitch-adjust chance comes from ParGn and
 * depends on the cycle, and BestPosition is recomputed on every call so it follows the memory as
 * it changes. ToString either creates GHSPrueba.xml with a first iteracion element or appends
 * another one to it.
 */
using HarmonySearch.HarmonyFamily;
using System;
using System.IO;
using System.Xml;
using Funciones;

namespace HarmonySearch.GlobalBestHarmonySearch
{
    internal class HarmonySolution : HarmonySolutionArray
    {
        /// <summary>
        /// Variables are rewritten in place before EvaluateFunction scores them, so the fitness
        /// always belongs to the latest improvisation.
        /// </summary>
        public override void Improvise(HarmonySolutionArray[] memoriaArmonica, int ciclo, Function funcion)
        {
            ImproviseHarmony(memoriaArmonica, ciclo);
            EvaluateFunction( funcion);
        }

        private void ImproviseHarmony(HarmonySolutionArray[] memoriaArmonica, int ciclo)
        {
            // The best index is found once before the loop, so every pitch adjustment in this call
            // draws from the same member.
            var variableIndex = BestPosition(memoriaArmonica);
            var parGn = ParGn(ciclo);
            for (var i = 0; i < Constants.NumberOfDimensions; i++)
            {
                // Each dimension is decided independently: a draw at or below Hmcr takes the value
                // from memory, any higher draw generates a random one.
                var pr = Constants.Rand.NextDouble();
                if (pr <= Constants.Hmcr) //memoria armónica
                {
                    // Rand.Next() is never negative, so the remainder lies in 0..Hms-1; the memory
                    // must hold at least Hms entries.
                    var rand = Constants.Rand.Next() % Constants.Hms;
                    Variables[i] = memoriaArmonica[rand].GetVariables(i);
                    var ajuste = Constants.Rand.NextDouble();
                    if (ajuste <= parGn)
                    {
                        // The adjusted value replaces the one just copied and comes from a random
                        // dimension of the best member, not necessarily dimension i; with two
                        // dimensions, x may receive the best member's y.
                        Variables[i] = memoriaArmonica[variableIndex].GetVariables(Constants.Rand.Next(0,Constants.NumberOfDimensions));

                        // Control de limites.
                        if (Variables[i] < Constants.LimiteInferior)
                            Variables[i] = Constants.LimiteInferior;
                        // A value outside LimiteInferior..LimiteSuperior is moved to the nearer
                        // bound.
                        if (Variables[i] > Constants.LimiteSuperior)
                            Variables[i] = Constants.LimiteSuperior;

                    }
                }
                else
                {
                    OneDimensionRandomlyGenerated(i);
                }
            }
        }
        /// <summary>
        /// Returns the index of the lowest Fitness among the first Hms members, so lower counts as
        /// better; because the comparison is strict, ties keep the earliest index.
        /// </summary>
        private static int BestPosition(HarmonySolutionArray[] memoriaArmonica)
        {
            var mejorFitness = memoriaArmonica[0].Fitness;
            int posMejorFitness = 0;
            for (int i = 1; i < Constants.Hms; i++)
            {
                if (mejorFitness > memoriaArmonica[i].Fitness)
                {
                    mejorFitness = memoriaArmonica[i].Fitness;
                    posMejorFitness = i;
                }
            }

            return posMejorFitness;
        }

        /// <summary>
        /// Linear in the cycle: with ParMin 0.1, ParMax 0.9 and Ni 100, cycle 50 gives 0.1 + 0.008
        /// * 50 = 0.5, and cycle Ni gives ParMax.
        /// </summary>
        private static double ParGn(int ciclo)
        {
            // Se calcula la frecuencia de ajuste.
            return Constants.ParMin + ((Constants.ParMax - Constants.ParMin) / Constants.Ni) * ciclo;
        }

        /// <summary>
        /// Writes the memory to XML and returns a fixed string. A missing file gets a new document
        /// whose root is the function name with spaces turned into underscores; an existing file is
        /// loaded and gains one more iteracion element under its root.
        /// </summary>
        public override string ToString(int ciclo, HarmonySolutionArray[] memoriaArmonica, Function function)
        {
            if (!File.Exists(Constants.SaveDirectory + "\\GHSPrueba.xml"))
            {
                var textWriter = new XmlTextWriter(Constants.SaveDirectory + "\\GHSPrueba.xml", System.Text.Encoding.UTF8);
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement(function.FunctionName.Replace(" ","_"));
                textWriter.WriteStartElement("iteracion"); //Etiqueta iteracion
                textWriter.WriteStartAttribute("iteracionValue");
                textWriter.WriteString(ciclo.ToString());
                textWriter.WriteEndAttribute();
                var index = 1;

                // A new file lists every member of the array through WriteVector, numbered from 1.
                foreach (var solutionArray in memoriaArmonica)
                {
                    WriteVector(textWriter, index, solutionArray);
                    index++;
                }
                textWriter.WriteEndElement(); // End Etiqueta iteracion
                textWriter.WriteEndElement();
                textWriter.WriteEndDocument();
                textWriter.Flush();
                textWriter.Close();
            }
            else
            {

                var xmlDocument = new XmlDocument();
                // With no resolver, Load does not fetch external resources referenced by the file.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(Constants.SaveDirectory + "\\GHSPrueba.xml");
                var xmlElementIteracion = xmlDocument.CreateElement("iteracion");
                var xmlAttributeIteration = xmlDocument.CreateAttribute("iteracionValue");
                xmlAttributeIteration.Value = ciclo.ToString();

                xmlElementIteracion.Attributes.Append(xmlAttributeIteration);
                // Without a root element the new iteracion is never attached, so nothing from this
                // cycle reaches the saved file.
                if (xmlDocument.DocumentElement != null)
                    xmlDocument.DocumentElement.AppendChild(xmlElementIteracion);

                // This branch writes only the first five members and only their first two
                // dimensions, so the memory needs at least five members and two dimensions or the
                // indexing throws.
                for (var j = 1; j <= 5; j++)
                {
                    var xmlElementVector = xmlDocument.CreateElement("vector");
                    var xmlAttributeVector = xmlDocument.CreateAttribute("vectorValue");
                    xmlAttributeVector.Value = j.ToString();

                    xmlElementVector.Attributes.Append(xmlAttributeVector);
                    xmlElementIteracion.AppendChild(xmlElementVector);

                    var xmlElementVectorX = xmlDocument.CreateElement("xValue");
                    xmlElementVectorX.InnerText = memoriaArmonica[j - 1].GetVariables(0).ToString();
                    xmlElementVector.AppendChild(xmlElementVectorX);

                    var xmlElementVectorY = xmlDocument.CreateElement("yValue");
                    xmlElementVectorY.InnerText = memoriaArmonica[j - 1].GetVariables(1).ToString();
                    xmlElementVector.AppendChild(xmlElementVectorY);

                    var xmlElementVectorFitness = xmlDocument.CreateElement("fitnessValue");
                    xmlElementVectorFitness.InnerText = memoriaArmonica[j - 1].Fitness.ToString();
                    xmlElementVector.AppendChild(xmlElementVectorFitness);
                }
                try
                {
                    xmlDocument.Save(Constants.SaveDirectory + "\\GHSPrueba.xml");

                }
                catch (Exception e)
                {
                    // Run discards the returned string, so a failed save is thrown.
                    throw new IOException("Ocurrio un error", e);
                }

            }
            return "working progress";
        }

    }
}
