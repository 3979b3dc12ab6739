namespace KB4
{
    partial class Table
    {
        /// <summary>
        /// Fills IndexRev with each Index value mapped back to its key.
        /// </summary>
        public void Rev()
        {
            foreach (var pair in Index)
            {
                // A repeated value keeps the first key enumerated; entries already in IndexRev
                // stay.
                if (!IndexRev.ContainsKey(pair.Value))
                {
                    IndexRev.Add(pair.Value, pair.Key);
                }
            }
        }
    }
}
