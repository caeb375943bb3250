namespace Funciones
{
    /// <summary>
    /// Objective to minimize, handed in by the library's caller; its default range bounds the search.
    /// </summary>
    public abstract class Function
    {
        public string FunctionName { get; set; }
        public double FunctionMinDefaultRange { get; set; }
        public double FunctionMaxDefaultRange { get; set; }

        public abstract double ValueFunction(double[] variables);

        /// <summary>
        /// Run puts the function itself in the output folder path, so it reads as its name.
        /// </summary>
        public override string ToString()
        {
            return FunctionName;
        }
    }
}
