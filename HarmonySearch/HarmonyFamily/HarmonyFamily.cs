/*
 * Holds the state and memory upkeep shared by the search variants: the memory array Hm, the reused
 * NewHarmony, and the scans that locate the memory's best and worst members. Subclasses supply Run
 * and InitializeHarmonyMemory.
 */
using Funciones;
using HarmonySearch.GlobalBestHarmonySearchLEM;

namespace HarmonySearch.HarmonyFamily
{
    public abstract class HarmonyFamily
    {
        public HarmonySolutionArray[] Hm;
        public HarmonySolutionArray NewHarmony;

        public abstract void InitializeHarmonyMemory(Function function);

        public virtual string Run(bool debug, Function funcion, HarmonySolutionArray[] harmonySolutionArray, params object[] args)
        {
            return string.Empty;
        }

        public void UpdateHm()
        {
            var worst = Hm[0].Fitness;
            var worstPosition = 0;

            for (var i = 1; i < Constants.Hms; i++)
            {
                // Finds the highest fitness, with ties keeping the earliest index, and overwrites
                // that slot only when the new harmony is strictly lower, copying values so
                // NewHarmony can be reused.
                if (worst >= Hm[i].Fitness) continue;
                worst = Hm[i].Fitness;
                worstPosition = i;
            }
            if (NewHarmony.Fitness < worst)
            {
                Hm[worstPosition].CopySolution(NewHarmony);
            }
        }

        /// <summary>
        /// Returns the index of the lowest fitness.
        /// </summary>
        public int BestPosition()
        {
            var best = Hm[0].Fitness;
            var bestPosition = 0;

            for (var i = 1; i < Constants.Hms; i++)
            {
                if (best <= Hm[i].Fitness) continue;
                best = Hm[i].Fitness;
                bestPosition = i;
            }
            return bestPosition;
        }

    }
}
