/*
 * Keeps a sorted list of so_the_ts values read from a DataView and a cursor into it, so callers
 * can step to the first, previous, next or last value and read the value at the cursor through
 * So_the_ts. A cursor of -1 means no position: the DataView was null, the starting value was
 * empty, or that value is not in the list. HasItem tells callers whether any value was loaded at
 * all.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;

namespace FATSCD
{
    class DataManager
    {
        List<string> _list = new List<string>();
        int _currentindex = -1;
        string _so_the_ts = "";

        public DataManager(DataView data, string so_the_ts)
        {
            _so_the_ts = so_the_ts;
            if(data == null) return; 
            // Values are trimmed before sorting, so a lookup only matches trimmed text. A null
            // DataView returns earlier, leaving the list empty and the cursor at -1.
            _list = data.Cast<DataRowView>().Select(x => x["so_the_ts"].ToString().Trim()).ToList();
            _list.Sort();
            if (string.IsNullOrEmpty(so_the_ts)) return;

            so_the_ts = so_the_ts.Trim();
            // IndexOf gives -1 when the trimmed value is absent, so the cursor starts with no
            // position.
            _currentindex = _list.IndexOf(so_the_ts);
        }

        internal string So_the_ts { get => _so_the_ts; }

        internal bool IsTop()
        {
            // This is also true at -1, so a cursor with no position counts as being at the top.
            return _currentindex <= 0;
        }

        internal bool IsBottom()
        {
            // With an empty list, Count - 1 is -1, so this is true. With three items it becomes
            // true at index 2.
            return _currentindex >= _list.Count - 1;
        }

        internal bool CanPrevious()
        {
            return _currentindex > 0;
        }

        internal bool CanNext()
        {
            return _currentindex < _list.Count - 1;
        }

        internal void MoveTop()
        {
            if (_list.Count == 0) _currentindex = -1;
            else _currentindex = 0;
            if (_currentindex < 0) return;
            _so_the_ts = _list[_currentindex];
        }

        internal void MovePrevious()
        {
            if (_list.Count == 0) _currentindex = -1;
            else _currentindex -= 1;
            if (_currentindex < 0) return;
            _so_the_ts = _list[_currentindex];
        }

        internal void MoveNext()
        {
            if (_list.Count == 0) _currentindex = -1;
            else _currentindex += 1;
            if (_currentindex >= 0 && _currentindex < _list.Count)
                _so_the_ts = _list[_currentindex];
        }

        internal void MoveBottom()
        {
            if (_list.Count == 0) _currentindex = -1;
            else _currentindex = _list.Count - 1;
            if (_currentindex < 0) return;
            _so_the_ts = _list[_currentindex];
        }

        internal bool HasItem
        {
            get => _list.Count > 0;
        }

        internal void Update(string so_the_ts)
        {
            // A value not already in the list is appended at the end, and the cursor stays where
            // it was.
            if (_list.IndexOf(so_the_ts) >= 0) return;
            _list.Add(so_the_ts);
        }
    }
}
