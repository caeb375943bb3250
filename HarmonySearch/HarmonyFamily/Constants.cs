using System;

namespace HarmonySearch.HarmonyFamily
{
    public class Constants
    {
        public static bool Debug;
        /// <summary>
        /// Seeded from the clock so each run differs; runs started within the same tick will share
        /// one sequence.
        /// </summary>
        public static Random Rand = new Random((int)DateTime.Now.Ticks);
        public static int NumberOfDimensions = 1;        /*Dimensiones*/
        
        public static int Hms = 5; /*Tamano de la memoria*/
        public static int Ni = 50000;/*Numero de iteraciones*/

        public static double Hmcr = 0.9;        /*Armony memory consideration rate*/
        public static double Par = 0.3;        /*Pitch Adjusting Rate*/
        public static double ParMin = 0.01;        /*Minimum Pitch Adjusting Rate*/
        public static double ParMax = 0.99;        /*Maximum Pitch Adjusting Rate*/
        public static double LimiteInferior = -30;
        public static double LimiteSuperior = 30;
        public static double Bw = 0.01; /*Fret width for continuous variables*/
        public static double BwMin = 0.0001;/*Minimum fret width*/
        /// <summary>
        /// Computed once at type initialization from the initial bounds (1/(20*60) ≈ 0.000833), so
        /// later bound changes do not update it.
        /// </summary>
        public static double BwMax = 1/(20*(LimiteSuperior - LimiteInferior));

        /// <summary>
        /// Integer division: with Hms = 5 this is 2 best and 2 worst vectors in the rule sample.
        /// </summary>
        public static int Hlgs = Hms/2;
        public static double Rru = 0.2;
        public static double Rcr = 0.9;

        public static string FileName = "Outputfile.csv";
        public static string SaveDirectory =
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)+ @"\PruebasGraficos";
    }//End of parameters
}
