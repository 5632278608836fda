namespace App
{
	/// <summary>
	/// Triplet
	/// </summary>
	public struct Triplet
	{
		/// <summary>
		/// position of recorder
		/// </summary>
		public int First;

		/// <summary>
		/// occupy index
		/// </summary>
		public int Second;

		/// <summary>
		/// free area index
		/// </summary>
		public int Third;

		/// <summary>
		/// Constructor of Triplet
		/// </summary>
		/// <param name="a_rec_pos">recorder position</param>
		/// <param name="a_occupy_idx">occupy index</param>
		/// <param name="a_free_idx">free area index</param>
		public Triplet(int a_rec_pos, int a_occupy_idx, int a_free_idx)
		{
			First = a_rec_pos;
			Second = a_occupy_idx;
			Third = a_free_idx;
		}
	}

	/// <summary>
	/// Pair
	/// </summary>
	public struct Pair
	{
		/// <summary>
		/// occupy index
		/// </summary>
		public int First;

		/// <summary>
		/// free area index
		/// </summary>
		public int Second;

		/// <summary>
		/// Constructor of Pair
		/// </summary>
		/// <param name="a_occupy_idx">occupy index</param>
		/// <param name="a_free_idx">free area index</param>
		public Pair(int a_occupy_idx, int a_free_idx)
		{
			First = a_occupy_idx;
			Second = a_free_idx;
		}
	}
}
