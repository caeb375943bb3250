/*
 * Builds new candidates for the improved harmony search and logs the memory to IHSPrueba.xml.
 * Improvise fills every dimension either from a random memory member or with a fresh random value.
 * Values taken from memory may then be shifted by a bandwidth and clamped, and the function is
 * evaluated last. Both the pitch-adjust probability and the bandwidth depend on the cycle: ParGn
 * moves linearly from ParMin toward ParMax, while BwGn moves geometrically from BwMax toward
 * BwMin. IHS.Run calls Improvise every cycle and, in debug mode, ToString, with cycles numbered
 * from 1.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Funciones;
using HarmonySearch.HarmonyFamily;

namespace HarmonySearch.ImprovedHarmonySearch
{
    internal class HarmonySolution : HarmonySolutionArray
    {
        /// <summary>
        /// The in-place improvisation must come before EvaluateFunction, or the stored fitness
        /// would describe the previous values.
        /// </summary>
        public override void Improvise(HarmonySolutionArray[] memoriaArmonica, int ciclo, Function funcion)
        {
            ImproviseHarmony(ciclo, memoriaArmonica);
            EvaluateFunction(funcion);
        }
      
        private static double ParGn(int ciclo)
        {
            // At cycle Ni the rate equals ParMax; each cycle adds one Ni-th of the range.
            return Constants.ParMin + ((Constants.ParMax - Constants.ParMin)/ Constants.Ni)*ciclo;
        }

        private static double BwGn(int ciclo)
        {
            // Geometric decay: with BwMax 1, BwMin 0.01 and Ni 100, fraccion is ln(0.01)/100 ≈
            // -0.046, so cycle 50 gives exp(-2.30) ≈ 0.1 and cycle Ni gives BwMin. The ratio
            // BwMin/BwMax must be positive, or the logarithm yields NaN or infinity.
            var fraccion = Math.Log(Constants.BwMin/Constants.BwMax)/Constants.Ni;
            return Constants.BwMax*Math.Exp(fraccion*ciclo);
        }

        private void ImproviseHarmony(int ciclo,HarmonySolutionArray[] memoriaArmonica)
        {
            // Both rates are computed once per call, so all dimensions of one improvisation share
            // the same probability and step size.
            var parGn = ParGn(ciclo);
            var bwGn = BwGn(ciclo);
#pragma warning disable 168
            for (var i = 0; i < Constants.NumberOfDimensions; i++)
            {
                double pr = Constants.Rand.NextDouble();
                if (pr <= Constants.Hmcr) //memoria armónica
                {
                    // Rand.Next() is non-negative, so the index stays in 0..Hms-1 provided the
                    // memory has at least Hms entries.
                    var rand = Constants.Rand.Next() % Constants.Hms;
                    this.Variables[i] = memoriaArmonica[rand].GetVariables(i);
                    var ajuste = Constants.Rand.NextDouble();
                    if (ajuste <= parGn)
                    {
                        // Se determina si el signo de la variacion del bw es positivo o negativo.
                        var aux = (Constants.Rand.NextDouble() < 0.5) ? -1 : 1;

                        // Ajustamos el valor de la variable aplicando la variacion.
                        this.Variables[i] += aux * bwGn;

                        // Control de limites.
                        if (this.Variables[i] < Constants.LimiteInferior)
                            this.Variables[i] = Constants.LimiteInferior;
                        // The shift is exactly bwGn, so a value within bwGn of a bound can land on
                        // it; with bounds -5..5, the value 4.8 shifted up by 0.5 gives 5.3, stored
                        // as 5.
                        if (this.Variables[i] > Constants.LimiteSuperior)
                            this.Variables[i] = Constants.LimiteSuperior;
                    }
                }
                else
                {
                    // Dimensions not taken from memory are regenerated at random by index.
                    OneDimensionRandomlyGenerated(i);
                }
            }
#pragma warning restore 168
        }

        /// <summary>
        /// Run deletes IHSPrueba.xml at the start of a debug run, so the first call builds the file
        /// and later calls append to it.
        /// </summary>
        public override string ToString(int ciclo, HarmonySolutionArray[] memoriaArmonica, Function function)
        {
            // insertamos una nueva vuelta;
            if (!File.Exists(Constants.SaveDirectory + "\\IHSPrueba.xml"))
            {
                var textWriter = new XmlTextWriter(Constants.SaveDirectory + "\\IHSPrueba.xml", Encoding.UTF8);
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement(function.FunctionName.Replace(" ", "_"));
                textWriter.WriteStartElement("iteracion"); //Etiqueta iteracion
                textWriter.WriteStartAttribute("iteracionValue");
                textWriter.WriteString(ciclo.ToString());
                textWriter.WriteEndAttribute();
                var index = 1;

                // A newly created file lists every memory member through WriteVector, numbered
                // from 1.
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
                // A null resolver stops Load from fetching external resources named in the file.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(Constants.SaveDirectory + "\\IHSPrueba.xml");
                var xmlElementIteracion = xmlDocument.CreateElement("iteracion");
                var xmlAttributeIteration = xmlDocument.CreateAttribute("iteracionValue");
                xmlAttributeIteration.Value = ciclo.ToString();

                xmlElementIteracion.Attributes.Append(xmlAttributeIteration);
                // If the file has no root element, the iteracion and its vectors stay detached and
                // are not saved.
                if (xmlDocument.DocumentElement != null)
                    xmlDocument.DocumentElement.AppendChild(xmlElementIteracion);

                // Only the first five members and their first two dimensions are written here, so
                // fewer members or dimensions make the indexing throw.
                for (var j = 1; j <= 5; j++)
                {
                    var xmlElementVector = xmlDocument.CreateElement("vector");
                    var xmlAttributeVector = xmlDocument.CreateAttribute("vectorValue");
                    xmlAttributeVector.Value = j.ToString();

                    xmlElementVector.Attributes.Append(xmlAttributeVector);
                    xmlElementIteracion.AppendChild(xmlElementVector);

                    var xmlElementVectorX = xmlDocument.CreateElement("xValue");
                    xmlElementVectorX.InnerText = memoriaArmonica[j-1].GetVariables(0).ToString();
                    xmlElementVector.AppendChild(xmlElementVectorX);

                    var xmlElementVectorY = xmlDocument.CreateElement("yValue");
                    xmlElementVectorY.InnerText = memoriaArmonica[j-1].GetVariables(1).ToString();
                    xmlElementVector.AppendChild(xmlElementVectorY);

                    var xmlElementVectorFitness = xmlDocument.CreateElement("fitnessValue");
                    xmlElementVectorFitness.InnerText = memoriaArmonica[j - 1].Fitness.ToString();
                    xmlElementVector.AppendChild(xmlElementVectorFitness);
                }
                try
                {
                    xmlDocument.Save(Constants.SaveDirectory + "\\IHSPrueba.xml");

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
