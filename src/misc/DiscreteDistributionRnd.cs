/*
 * Stores running sums of the weights. Next draws r in [0, total) and returns the first index whose
 * running sum exceeds r.
 */
using System.Collections.Generic;

namespace misc
{
    /// <summary>
    /// Draws an index with probability weight / sum of weights.
    /// </summary>
    public class DiscreteDistributionRnd
    {
        readonly int[] _cumulative;

        public DiscreteDistributionRnd(List<int> weights)
        {
            _cumulative = new int[weights.Count];
            int sum = 0;
            for (int i = 0; i < weights.Count; ++i)
            {
                sum += weights[i];
                _cumulative[i] = sum;
            }
        }

        public int Next(System.Random random)
        {
            int total = _cumulative.Length > 0 ? _cumulative[_cumulative.Length - 1] : 0;
            int r = random.Next(total);
            for (int i = 0; i < _cumulative.Length; ++i)
            {
                // For weights 2, 0, 3 the sums are 2, 2, 5. r of 0–1 gives index 0, and r of 2–4
                // gives index 2. A zero weight is never picked.
                if (r < _cumulative[i])
                {
                    return i;
                }
            }
            return _cumulative.Length - 1;
        }
    }
}
