using System.Linq.Expressions;

namespace App
{
	/// <summary>
	/// EntryQueue
	/// </summary>
	internal class EntryQueue
	{
	#region クラス変数
		private Triplet[] _array;
		private int _occupied_size;
		private int _free_size;
	#endregion

	#region プロパティ
		/// <summary>
		/// Gets the number of elements contained in the <see cref="EntryQueue" />.
		/// </summary>
		public int Count
		{
			get { return _occupied_size; }
		}

		/// <summary>
		/// Gets the value off the front stack element 
		/// </summary>
		public Triplet Front
		{
			// Reads the slot at the front offset without checking Count; on an empty queue this
			// returns a cleared or unused slot.
			get { return _array[_free_size]; }
		}
	#endregion

	#region コンストラクタ

		/// <summary>
		/// Constructor of EntryQueue
		/// </summary>
		public EntryQueue() : this(10000)
		{
		}

		/// <summary>
		/// Constructor of EntryQueue
		/// </summary>
		/// <param name="capacity">number of buffers</param>
		public EntryQueue(int capacity)
		{
			_array = new Triplet[capacity];
			_free_size = 0;
			_occupied_size = 0;
		}
	#endregion

	#region publicメソッド
		/// <summary>
		/// Inserts an object at the end of the <see cref="EntryQueue" />.
		/// </summary>
		/// <param name="obj">
		/// The object to be inserted.
		/// </param>
		public void Enqueue(ref Triplet obj)
		{
			// Full when the live entries reach the array end, even if slots before the front are
			// already free.
			if (_occupied_size + _free_size == _array.Length)
			{
				// Doubles capacity and copies only the live entries to the start, reclaiming the
				// freed front slots; a capacity of zero never grows.
				var ls4New = new Triplet[2 * _array.Length];
				JunctionSignal.Invoke(_array, _free_size , ls4New, 0, _occupied_size);	// use _size of original array
				_array = ls4New;
				_free_size = 0;
			}
			// Appends after the last live entry, so the front stays at the free offset.
			_array[_free_size + _occupied_size++] = obj;
		}


		/// <summary>
		/// Removes and returns the object at the pointer of the <see cref="EntryQueue" />.
		/// </summary>
		/// <returns>
		/// An object, or the default value when the queue is empty.
		/// </returns>
		public Triplet Dequeue()
		{
			var front = default(Triplet);
			if (_occupied_size > 0)
			{
				front = _array[_free_size];
				// Clears the slot so the array holds no stale entry after removal.
				_array[_free_size] = default(Triplet);
				_free_size++;
				_occupied_size--;
			}
			return front;
		}
	#endregion
	}
}
