using System;
using System.Collections.Generic;

namespace Game.Shared
{
    /// Class <c>AliasMethod</c> is used to efficiently generate discrete numbers between [0,n).
    public sealed class AliasMethod
    {

        /// <summary>
        /// For each column, the index returned when the probability test fails.
        /// </summary>
        private readonly int[] alias;
        /// <summary>
        /// For each column, the chance of keeping that column's own index, from 0 to 1.
        /// </summary>
        private readonly double[] probability;

        /// <param name="probabilitiesSrc">probabilities, per element, to generate each index</param>
        public AliasMethod(List<double> probabilitiesSrc)
        {
            //throw if the probabilities or random numbers aren't defined
            if (probabilitiesSrc == null )
            {
                throw new ArgumentException("Probability vector and random must not be null" );
            }

            //quit if no indexes to generate
            if (probabilitiesSrc.Count == 0 )
            {
                throw new ArgumentException("Probability vector must be nonempty." );
            }

            //normalize probabilities to one
            List<double> normalizedProbabilities = new List<double>(probabilitiesSrc.Count );
            int index;
            // Weights need not sum to 1; e.g. {1,3} becomes {0.25,0.75}. A zero sum gives NaN and
            // negative weights are not rejected.
            double sum = 0;

            index = 0;
            for (; index < probabilitiesSrc.Count; ++index)
            {
                sum += probabilitiesSrc[index];
            }

            index = 0;
            for (; index < probabilitiesSrc.Count; ++index)
            {
                normalizedProbabilities.Add(probabilitiesSrc[index] / sum);
            }

            //create arrays for alias method
            probability = new double[normalizedProbabilities.Count];
            alias = new int[normalizedProbabilities.Count];
            // Each of n columns holds 1/n of the total mass, e.g. 0.5 each for n = 2.
            double probabilityPerBucket = 1.0 / normalizedProbabilities.Count;

            //split probabilities into what will fit into the evenly divided buckets
            List<int> smallProbabilityBuckets = new List<int>();
            List<int> largeProbabilityBuckets = new List<int>();

            for (int i = 0; i < normalizedProbabilities.Count; ++i)
            {
                //put element in a large bucket if it can't fit into one bucket
                if (normalizedProbabilities[i] >= probabilityPerBucket)
                {
                    largeProbabilityBuckets.Add(i);
                }

                    //put in into a small bucket otherwise
                else
                {
                    smallProbabilityBuckets.Add(i);
                }
            }

            //merge large probabilities into buckets with room until all small files have buckets
            while (smallProbabilityBuckets.Count > 0 && largeProbabilityBuckets.Count > 0)
            {

                //pop an element no larger than a bucket and one that might overfill a bucket
                int currentSmall = smallProbabilityBuckets[smallProbabilityBuckets.Count - 1];
                smallProbabilityBuckets.RemoveAt(smallProbabilityBuckets.Count - 1);
                int currentLarge = largeProbabilityBuckets[largeProbabilityBuckets.Count - 1];
                largeProbabilityBuckets.RemoveAt(largeProbabilityBuckets.Count - 1);

                /*
                 * since small element is no larger than a bucket, probability is the current normalized
                 * probability fit into the buckets 
                 */
                probability[currentSmall] = normalizedProbabilities[currentSmall] * normalizedProbabilities.Count;
                alias[currentSmall] = currentLarge;

                //update the bucket to encompass the current small bucket subtracted
                normalizedProbabilities[currentLarge] = normalizedProbabilities[currentLarge] + normalizedProbabilities[currentSmall] - probabilityPerBucket;

                //attempt to place large probability back into large buckets
                if (normalizedProbabilities[currentLarge] >= 1.0 / normalizedProbabilities.Count)
                {
                    largeProbabilityBuckets.Add(currentLarge);
                }

                //place into small buckets if the bucket overfilled
                else
                {
                    smallProbabilityBuckets.Add(currentLarge);
                }
            }

            /*
             * handle to-do probabilities that have no probabilities to be combined with
             * this should only occur due to rounding or assumptions when picking the 
             * small and large buckets
             */
            while (smallProbabilityBuckets.Count > 0)
            {
                int currentSmallIndex = smallProbabilityBuckets[smallProbabilityBuckets.Count - 1];
                smallProbabilityBuckets.RemoveAt(smallProbabilityBuckets.Count - 1);
                // Leftovers are full columns that never use their alias, so rounding drift cannot
                // pick an unfilled column.
                probability[currentSmallIndex] = 1;
            }

            //see comment by the above while loop
            while (largeProbabilityBuckets.Count > 0)
            {
                int currentLargeIndex = largeProbabilityBuckets[largeProbabilityBuckets.Count - 1];
                largeProbabilityBuckets.RemoveAt(largeProbabilityBuckets.Count - 1);
                probability[currentLargeIndex] = 1;
            }
        }

        //<summary>Function next is called to generate an index using the alias method</summary>
        //<returns>suggested index for discrete distribution</returns>
        public int next(RNG random)
        {
            // Picks a column uniformly from 0 to n-1, then a coin with that column's probability
            // picks between it and its alias; each call is O(1).
            int column = random.rand(probability.Length);
            bool hitProbability = random.randd() < probability[column];
            return hitProbability ? column : alias[column];
        }
    }
}
