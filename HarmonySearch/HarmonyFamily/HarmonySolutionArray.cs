/*
 * Base type for one candidate solution: a vector of NumberOfDimensions values, sized once at
 * construction, plus its fitness. It offers random generation within the shared bounds, evaluation
 * through a Function, copying, and text and XML output. It also has empty Improvise and ToString
 * hooks that each search variant overrides with the overload it uses.
 */
using System.Xml;
using Funciones;

namespace HarmonySearch.HarmonyFamily
{
    public abstract class HarmonySolutionArray
    {
        public double Fitness { get; set; }
        private readonly double[] _variables;

        public double[] Variables
        {
            // Returns the backing array itself, so subclasses write dimensions through it.
            get { return _variables; }
        }

        protected HarmonySolutionArray()
        {
            _variables = new double[Constants.NumberOfDimensions];
        }

        public void AllDimensionsRandomlyGenerated(Function function)
        {
            for (var i = 0; i < Constants.NumberOfDimensions; i++)
            {
                OneDimensionRandomlyGenerated(i);
            }
            // Dimensions are drawn with whatever bounds Constants holds at that moment;
            // EvaluateFunction sets the bounds from the function only afterward, which affects
            // later draws.
            EvaluateFunction(function);
        }

        public void OneDimensionRandomlyGenerated(int posicionVectorVariables)
        {
            _variables[posicionVectorVariables] = Constants.LimiteInferior
                                  + (Constants.LimiteSuperior - Constants.LimiteInferior) * Constants.Rand.NextDouble();
        }

        public virtual void Improvise(HarmonySolutionArray[] memoriaArmonica, int ciclo, Function function)
        {

        }

        public virtual void Improvise(HarmonySolutionArray[] memoriaArmonica, Function function)
        {

        }

        public virtual void Improvise(HarmonySolutionArray[] memoriaArmonica, int ciclo, 
            System.Collections.Generic.List<prism.Rule> reglas, Function function, params object[] args)
        {
        }
    
        protected void EvaluateFunction(Function function)
        {
            // These bounds are static, so evaluating any solution resets the range used by every
            // later random draw and clamp.
            Constants.LimiteInferior = function.FunctionMinDefaultRange;
            Constants.LimiteSuperior = function.FunctionMaxDefaultRange;
            Fitness = function.ValueFunction(_variables);
        }

        public override string ToString()
        {
            var temp = "Var: ";
            for (var i = 0; i < Constants.NumberOfDimensions; i++)
            {
                temp += _variables[i] + "\t";
            }
            temp += " F: " + Fitness;
            return temp;
        }

        public virtual string ToString(int ciclo, HarmonySolutionArray[] memoriaArmonica, Function function)
        {
            return "";
        }

        /// <summary>
        /// Writes one vector element with its number, dimensions 0 and 1 as xValue and yValue, and
        /// the fitness.
        /// </summary>
        internal void WriteVector(XmlTextWriter textWriter, int vectorValue, HarmonySolutionArray solutionArray)
        {
            textWriter.WriteStartElement("vector");
            textWriter.WriteStartAttribute("vectorValue");
            textWriter.WriteString(vectorValue.ToString());
            textWriter.WriteEndAttribute();
            textWriter.WriteElementString("xValue", solutionArray.GetVariables(0).ToString());
            textWriter.WriteElementString("yValue", solutionArray.GetVariables(1).ToString());
            textWriter.WriteElementString("fitnessValue", solutionArray.Fitness.ToString());
            textWriter.WriteEndElement();
        }

        public double GetVariables(int index)
        {
            return _variables[index];
        }

        public void CopySolution(HarmonySolutionArray original)
        {
            // Copies element by element into this solution's own array, so the two remain separate
            // afterward.
            for (var i = 0; i < Constants.NumberOfDimensions; i++)
            {
                _variables[i] = original._variables[i];
            }
            Fitness = original.Fitness;
        }
    }
}
