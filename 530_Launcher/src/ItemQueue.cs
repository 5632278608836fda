using System;
using System.Collections.Generic;

namespace Launcher
{
    /// <summary>
    /// 반복 가능한 내부 배열(Array)을 가지는 큐(Queue) 구현 클래스
    /// </summary>
    internal class ItemQueue {

        #region Field
        #region Private Field
        private Coordinate[] _items;
        private int _count = 0;
        private int _head = 0;
        #endregion
        #endregion

        #region Constructor

        /// <summary>
        /// Starts with room for 10000 items.
        /// </summary>
        public ItemQueue() : this(10000) { }
        /// <summary>
        /// 새로운 ItemQueue 클래스를 초기화한다.
        /// </summary>
        /// <param name="capacity">ItemQueue가 포함할 수 있는 예상 요소 수를 을 선언한다.</param>
        public ItemQueue(int capacity) {
            this._items = new Coordinate[capacity];
            this._head = 0;
            this._count = 0;
        }

        #endregion
        #region Property

        /// <summary>
        /// ItemQueue에 포함된 요소의 갯수를 반환한다.
        /// </summary>
        public int Count {
            get {
                return this._count;
            }
        }

        public Coordinate Front {
            get { return _items[_head]; }
        }

        #endregion
        
        #region Function
        #region Public Function

        /// <summary>
        /// ItemQueue에 개체를 가장 뒷 자리에 추가한다.
        /// </summary>
        /// <param name="item">추가할 개체</param>
        public void Enqueue(ref Coordinate item) {
            // Space runs out when the tail reaches the end of the array. The array then doubles
            // and the live items move to the front, e.g. length 4, head 2, count 2 becomes length
            // 8, head 0.
            if((_count + _head) == _items.Length) {
                Coordinate[] temp = new Coordinate[_items.Length * 2];
                Array.Copy(this._items, _head, temp, 0, _count);
                this._items = temp;
                this._head = 0;
            }
            this._items[_head + _count++] = item;
        }

        /// <summary>
        /// ItemQueue의 첫 번째 개체를 제거하고 반환한다.
        /// </summary>
        /// <returns></returns>
        public Coordinate Dequeue() {
            // On an empty queue this returns a Coordinate with all fields zero.
            Coordinate result = new Coordinate();
            if(this._count > 0) {
                result = this._items[_head];
                // Resets the freed slot to its default value, and head moves forward instead of
                // items shifting.
                this._items[_head++] = new Coordinate();
                _count--;
            }
            return result;
        }

        #endregion

        #endregion
    }
}
