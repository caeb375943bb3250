/*
 * Improvises one new harmony for the basic search and evaluates it with the inherited
 * EvaluateFunction. For each dimension, with probability Hmcr the value is copied from a random
 * stored harmony and then, with probability Par, moved one Bw up or down and clamped. Otherwise
 * the value is drawn uniformly over the bounds. ToString records the memory of each iteration in
 * an XML file.
 */
using Funciones;
using HarmonySearch.HarmonyFamily;

namespace HarmonySearch.HarmonySearch
{
    public class HarmonySolution : HarmonyFamily.HarmonySolutionArray
    {
        public override void Improvise(HarmonySolutionArray[] memoriaArmonica, Function function)
        {
            ImproviseHarmony(memoriaArmonica);
            EvaluateFunction(function);
        }

        private void ImproviseHarmony(HarmonySolutionArray[] memoriaArmonica)
        {
            for (var i = 0; i < Constants.NumberOfDimensions; i++)
            {
                var d = Constants.Rand.NextDouble();
                if (d <= Constants.Hmcr)
                {
                    // Next() is never negative, so the modulo gives an index from 0 to Hms - 1.
                    var rand = Constants.Rand.Next() % Constants.Hms;
                    Variables[i] = memoriaArmonica[rand].GetVariables(i);

                    d = Constants.Rand.NextDouble();
                    if (d <= Constants.Par)
                    {
                        double s;
                        if (Constants.Rand.NextDouble() < 0.5)
                            s = -1;
                        else
                            s = 1;
                        Variables[i] = Variables[i] + s*(Constants.Bw);
                        // Clamping keeps the value inside the bounds; with limits of -30 and 30
                        // and Bw 0.01, 29.995 plus one step gives 30.005, which becomes 30.
                        if (Variables[i] < Constants.LimiteInferior) Variables[i] = Constants.LimiteInferior;
                        if (Variables[i] > Constants.LimiteSuperior) Variables[i] = Constants.LimiteSuperior;
                    }
                }
                else
                {
                    OneDimensionRandomlyGenerated(i);
                }
            }
        }

        public override string ToString(int ciclo, HarmonySolutionArray[] memoriaArmonica, Function function)
        {
            // The first call creates the file with a root element named after the function, with
            // underscores in place of spaces, holding one iteration element with every stored
            // harmony; later calls load the file and append one more iteration.
            if (!System.IO.File.Exists(Constants.SaveDirectory + "\\HSPrueba.xml"))
            {
                var textWriter = new System.Xml.XmlTextWriter(Constants.SaveDirectory + "\\HSPrueba.xml",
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
                    WriteVector(textWriter, contHarmony, solutionArray);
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
                // Without a resolver, loading does not fetch external resources the file refers
                // to.
                document.XmlResolver = null;
                document.Load(Constants.SaveDirectory + "\\HSPrueba.xml");
                var iteracion = document.CreateElement("iteracion");
                var iteracionAtributo = document.CreateAttribute("iteracionValue");
                iteracionAtributo.Value = ciclo.ToString();
                iteracion.Attributes.Append(iteracionAtributo);
                document.DocumentElement?.AppendChild(iteracion);
                // Only the first five stored harmonies are appended, each with dimensions 0 and 1
                // and its fitness.
                for (var i = 1; i <= 5; i++)
                {
                    var vector = document.CreateElement("vector");
                    var xml = document.CreateAttribute("vectorValue");
                    xml.Value = i.ToString();
                    vector.Attributes.Append(xml);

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
                    document.Save(Constants.SaveDirectory + "\\HSPrueba.xml");
                }
                catch (System.Exception e)
                {
                    // Save failures surface as an IOException with the original exception as the
                    // inner one.
                    throw new System.IO.IOException("Ocurrio un error", e);
                }
            }

            // Run concatenates this fixed text in debug mode; the data goes to the file.
            return "working progress";
        }
    }
}
