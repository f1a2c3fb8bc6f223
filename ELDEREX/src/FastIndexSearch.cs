using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
	/// <summary>
	/// Represent an optimized search through sorted tables, by calculating a quick search table.
	/// </summary>
	internal class FastIndexSearch
	{
		/// <summary>
		/// n_max is the max size of the initial quick search table (size 1000 best case, and 100 worst case)
		/// This property can be set from outside.
		/// </summary>
		public int N_max
		{
			get
			{
				return this.n_max;
			}
			set
			{
				this.n_max = value;
				if ( n_max < 100 ) 
					n_max = 100;
			}
		}
		
		// Initial table of values, at creation
		private double[] tab_abscissas;
		
		// Index table, same table size of the previous one, at creation.
		// Shuffled accordingly.
		private int[] tab_indexes;

		private readonly double xmin, xmax;
		
		// number of steps for the quick search
		private readonly int n_steps;
		
		// New intermediate abcissas when the quick search table
		// is initialized.
		private readonly double[] tab_abscissasFixedStep;
		
		// Index table that matches indexes in initial abcissas table
		// that matches the fixed steps table
		private readonly int[] tab_IndexesFixedStep;
		
		private readonly double coeff;
		private int n_max;
		
		private GetIndexFunction indexFunction;
		
		
		
		// CTor
		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="arg_tab_abcissas">Table of abcissas from the tabulated data</param>
		public FastIndexSearch( IList<double> arg_tab_abcissas )
		{

			// Tables of two or fewer entries have a single interval, so index 0 always applies;
			// the early return leaves every other field null or zero.
			if ( arg_tab_abcissas.Count <= 2 )
			{
				indexFunction = GetIndexSimple;
				return;
			}
			else
				indexFunction = GetIndexComplex;
			
			// Assigned to the field, bypassing the setter's floor of 100. n_steps and the tables
			// are readonly, so changing N_max later never rebuilds them.
			this.n_max = 1000;
			
			// Le tableau des abcissas qui deviendra la propriété this.tab_abscissas
			if ( arg_tab_abcissas.Count >= 1 )
			{
				tab_abscissas = arg_tab_abcissas.ToArray();
				xmin = tab_abscissas[0];
				xmax = tab_abscissas[ tab_abscissas.Length - 1];
			}

			tab_indexes = new int[tab_abscissas.Length];


			// Comparer tous les éléments de la liste une par une
			// en choisissant le plus petit entre les 2 éléments.
			// prendre le plus petit écart entre 2 points successifs.
			double minDelta = Double.MaxValue;
			for ( int i = 0 ; i < tab_abscissas.Length ; i++)
			{
				// Ne considérer que les null au départ
				tab_indexes[i] = i;
				
				if ( i < tab_abscissas.Length - 1)
				{
					// Les indexs

					// Comparer toutes les abcisse entre elles pour prendre la plus petite
					minDelta = Math.Min( minDelta, tab_abscissas[i + 1] - tab_abscissas[i] );
				}
			}

			// Calculer l'intervalle de test
			if ( (xmax-xmin) > 1E-12 )
			{
				// Bucket count chosen so a step is no wider than the smallest gap: range 0..10
				// with minDelta 0.5 gives 20, hence n_steps 21, capped by n_max.
				double length = minDelta > 1E-12 ? (xmax-xmin) / minDelta : n_max;
				length = Math.Min(n_max, length );
				
				// Le +1 c'est pour que le tableau ne soit pas vide par défaut
				n_steps = 1 + (int)(length);
			}
			
			// Limitation du nombre d'index (borné par n_max)
			n_steps = Math.Max(1, Math.Min(n_steps, n_max));
			
			// Le coeff permet d'accélérer le calcul
			if ( Math.Abs(xmax-xmin) < 1E-12 )
				coeff = 0.0;
			else
				coeff = (n_steps -1) / (xmax - xmin);

			
			// Création du tableau de sortie ( tableaux 1D contenant les abscissas)
			// le résultat des cotes sera un tableau de tableaux 2D. Pour chaque cote
			// un tableau d'abscissas a évaluer.
			tab_abscissasFixedStep = new double[n_steps];

			// Création d'un tableau à côté du tablo des abscissasFixedStep
			// pour renseigner les indexs. Cela suppose que les deux classes
			// listes et tableaux implémente l'interface IList<T>
			tab_IndexesFixedStep = new int[n_steps];
			// Bouclage sur les indexs

			for (int i = 0; i < n_steps; i++)
			{
				// The fixed step is (xmax - xmin) / (n_steps - 1); with 0..10 and 21 steps the
				// samples are 0, 0.5, ..., 10, so the last one lands on xmax.
				tab_abscissasFixedStep[i] = xmin + i / coeff;
				
				// premier d'index -1
				int index = -1;
				
				// bouclage sur les abscissas d'origine
				// -1 pour ne pas dépasser la taille possible du tableau
				for ( int j = 0 ; j < tab_abscissas.Length ; j++)
				{
					// Takes the first interval j whose bounds enclose the sample; Math.Min makes
					// the last j compare against itself so the read stays in range. Assumes
					// ascending abscissas.
					if ( tab_abscissasFixedStep[i] >= tab_abscissas[j]
					    && tab_abscissasFixedStep[i] <= tab_abscissas[ Math.Min(j + 1, tab_abscissas.Length -1 )] )
					{
						index = j;
						break;
					}
				}
				
				// Cas particulier où aucune abscisse n'a été trouvé
				// c'est à dire x > xmax, alors x = tab_aboissas[ taille - 1]
				if ( index == -1 )
					index = tab_abscissas.Length -1;
				
				// Mettre à jour le tableo des indexs
				tab_IndexesFixedStep[i] = tab_indexes[index];
				
			}
		}
		
		
		/// <summary>
		/// Public call to get the index. The GetIndex call of this class is just an abstraction of the real one ( in a middle proxy)
		/// </summary>
		/// <param name="arg_x">abcissa value used in the evaluation</param>
		/// <returns>Return the index corrspoding to the abcissa in the original and qivk search tables</returns>
		public int GetIndex( double arg_x )
		{
			return indexFunction(arg_x);
		}
		
		private int GetIndexSimple(double  arg_x)
		{
			return 0;
		}
		
		/// <summary>
		/// Gets index mathcing the arg_x value in the quick search table.
		/// </summary>
		/// <param name="arg_x">abcissa value used in the evaluation</param>
		/// <returns>Return the index corrspoding to the abcissa in the original and qivk search tables</returns>
		private int GetIndexComplex(double  arg_x)
		{
			// On calcule l'index de la cote, à laquelle le point appartient

			// Moyen efficace d'obtenir l'index en O(c) c=1
			// le coeff vaut (n_steps -1 ) / (xmax - xmin)
			int index = (int)Math.Floor((arg_x-xmin) * coeff);

			// on borne au max à la taille des steps
			index = Math.Max(0, Math.Min(index, n_steps-2));

			// l'index initial est connu grâce au tableau des index
			index = tab_IndexesFixedStep[index];

			// on corrige (s'il n'y a pas assez de valeurs)
			if ( index + 1 >= tab_abscissas.Length)
			{
				index = tab_abscissas.Length - 2;
				if ( index < 0 )
					index = 0;
			}
			// The bucket's interval can only lie at or left of the one holding arg_x, so the scan
			// only moves forward, to the first interval whose right end reaches arg_x.
			if ( arg_x >= tab_abscissas[index+1] )
			{
				for (int i = index ; i < tab_abscissas.Length-1 ; i++)
				{
					if ( arg_x <= tab_abscissas[i+1] )
					{
						index = i;
						break;
					}
				}
			}
			
			// nouvelle vérification de l'index
			if ( index >= tab_abscissas.Length - 1)
				index = tab_abscissas.Length - 1;
			
			return index;
		}

		private delegate int GetIndexFunction( double arg_x );
	}
}
