/*
 * Induces a conjunctive rule of per-attribute intervals from rows labelled by Fitness, where 1
 * counts as high and any other value as low. GenerateFullRule calls GenerateSingleRule repeatedly,
 * and each call returns the single interval, across all remaining columns, that covers the largest
 * share of high rows. After each pick, rows outside the interval are dropped and the chosen column
 * is removed from every row and from the position list, until no positions remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace prism
{
	/// <summary>
	/// Orders by original attribute position, so sorting a conjunction lists its intervals in
	/// column order.
	/// </summary>
	public class Rule : IComparable<Rule>
	{
		public int OriginalPositionOfAttribute;
		public double RuleMaxValue;
		public double RuleMinValue;

		public int CompareTo (Rule other)
		{
			return OriginalPositionOfAttribute.CompareTo (other.OriginalPositionOfAttribute);
		}

		public override string ToString ()
		{
			return OriginalPositionOfAttribute + "(" + RuleMinValue.ToString ("0.000") + " - " + RuleMaxValue.ToString ("0.000") + ")";
		}
	}

	public class LEM
	{
		readonly double _bandwith = double.NaN;
		readonly double _maximo = double.NaN;
		readonly double _minimo = double.NaN;

		public LEM (double li, double ls, double bw)
		{
			_minimo = li;
			_maximo = ls;
			_bandwith = bw;
		}

		/// <summary>
		/// Mutates all three lists. Atributos[k] of each row must stay aligned with
		/// vectorPosiciones[k], which holds because the same index is removed from both.
		/// </summary>
		public void GenerateFullRule (List<HV> hmReducido, List<int> vectorPosiciones, List<Rule> reglaConjuntiva)
		{
			while (vectorPosiciones.Count != 0) {
				Rule reglaActual = GenerateSingleRule (hmReducido, vectorPosiciones);
				reglaConjuntiva.Add (reglaActual);
				int index = vectorPosiciones.FindIndex (posicion => posicion == reglaActual.OriginalPositionOfAttribute);
				List<int> eliminarHV = new List<int> ();
				for (int i = 0; i < hmReducido.Count; i++) {
					if (hmReducido [i].Atributos [index] >= reglaActual.RuleMinValue && hmReducido [i].Atributos [index] <= reglaActual.RuleMaxValue)
						continue;
					eliminarHV.Add (i);
				}
				IEnumerable<int> orden = from w in eliminarHV
					orderby w descending
					select w;
				// Removing in descending index order keeps the indices not yet removed valid.
				foreach (int id in orden) {
					hmReducido.RemoveAt (id);
				}

				foreach (var hv in hmReducido) {
					hv.Atributos.RemoveAt (index);
				}
				vectorPosiciones.RemoveAt (index);
			}
		}

		/// <summary>
		/// Needs at least one row; otherwise PRsingle has no entries and PRsingle[0] fails.
		/// </summary>
		public Rule GenerateSingleRule (List<HV> atributosActuales, List<int> vectorPosiciones)
		{
			var rule = new Rule ();

			var listofordenados = new List<Probabilidadrule> ();
			var pr = 0;
			foreach (int posatr in vectorPosiciones) {
				var ordenados = new List<Orden> ();
				foreach (HV cur in atributosActuales) {
					var i = ordenados.FindIndex (px => px.Valor == cur.Atributos [pr]);
					if (i >= 0) {
						if (cur.Fitness == 1)
							ordenados [i].Altos++;
						else
							ordenados [i].Bajos++;
					} else {
						var t = new Orden { Valor = cur.Atributos [pr] };
						if (cur.Fitness == 1)
							t.Altos++;
						else
							t.Bajos++;
						ordenados.Add (t);
					}
				}
				ordenados.Sort ();

				var PRsingle = new List<Probabilidadrule> ();
				double minactual = double.NaN;
				int altos = 0;
				// Example with bandwidth 2, bounds 0 and 10, value 1 high and value 3 low. The
				// first interval runs from 0 (1 - 2 clamped up) to 2 (the midpoint), with
				// probability 1/2. The second runs from 2 to 5, with probability 0. So 0 to 2
				// wins.
				for (int i = 0; i < ordenados.Count; i++) {
					if (i == 0) {
						minactual = ordenados [i].Valor - _bandwith;
						if (minactual < _minimo)
							minactual = _minimo;
					} else {
						// NaN means the previous interval just closed, so a new one starts no
						// lower than the midpoint to the previous value. Otherwise the open
						// interval keeps its start.
						if (double.IsNaN (minactual)) {
							minactual = ordenados [i].Valor - _bandwith;
							if (minactual < _minimo)
								minactual = _minimo;

							double d = (ordenados [i].Valor + ordenados [i - 1].Valor) / 2;
							if (d > minactual)
								minactual = d;
						}
					}

					double maxactual;
					if (i + 1 == ordenados.Count) {
						maxactual = ordenados [i].Valor + _bandwith;
						if (maxactual > _maximo)
							maxactual = _maximo;
					} else {
						maxactual = ordenados [i].Valor + _bandwith;
						if (maxactual > _maximo)
							maxactual = _maximo;
						double d = (ordenados [i].Valor + ordenados [i + 1].Valor) / 2;
						if (d < maxactual)
							maxactual = d;
					}

					altos += ordenados [i].Altos;
					// Closes the interval at a mixed value, at the last value, or where the next
					// value switches between having and lacking high rows. The last-value test
					// precedes the i + 1 lookups, so they never index past the end.
					if ((ordenados [i].Altos != 0 && ordenados [i].Bajos != 0) || (i + 1 == ordenados.Count) ||
					    ((ordenados [i].Altos != 0 && ordenados [i + 1].Altos == 0) || (ordenados [i].Altos == 0 && ordenados [i + 1].Altos != 0))) {
						// Divides by all current rows, not just the rows inside this interval.
						var op = new Probabilidadrule { Posatr = posatr, Min = minactual, Max = maxactual, Probabilidad = (altos * 1.0) / (atributosActuales.Count), Wide = maxactual - minactual };
						PRsingle.Add (op);
						minactual = double.NaN;
						altos = 0;
					}
				}
				PRsingle.Sort ();
				listofordenados.Add (PRsingle [0]);
				pr++;
			}
			listofordenados.Sort ();
			rule.RuleMinValue = listofordenados [0].Min;
			rule.RuleMaxValue = listofordenados [0].Max;
			rule.OriginalPositionOfAttribute = listofordenados [0].Posatr;
			return rule;
		}

		class Probabilidadrule : IComparable<Probabilidadrule>
		{
			public double Max;
			public double Min;
			public int Posatr;
			public double Probabilidad;
			public double Wide;

			/// <summary>
			/// Sorts the highest probability first and breaks ties with the narrower interval.
			/// </summary>
			public int CompareTo (Probabilidadrule other)
			{
				int r = -1 * Probabilidad.CompareTo (other.Probabilidad);
				if (r == 0) {
					r = Wide.CompareTo (other.Wide);
				}
				return r;
			}
		}

		class Orden : IComparable<Orden>
		{
			public int Altos;
			public int Bajos;
			public double Valor;

			public int CompareTo (Orden other)
			{
				return Valor.CompareTo (other.Valor);
			}
		}
	}

	public class HV : IComparable<HV>
	{
		public int Fitness;
		public List<double> Atributos = new List<double> ();

		public int CompareTo (HV other)
		{
			// Compares rows by their last attribute value.
			return Atributos [Atributos.Count - 1].CompareTo (other.Atributos [other.Atributos.Count - 1]);
		}
	}
}
