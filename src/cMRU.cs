using System;

namespace Braranex.VisualizzaDoc.WinApp
{
    /// <summary>
    /// Most-recently-used list kept 1-based: slot 0 of the array is never used, so items live at
    /// indexes 1..Count and the newest is always at 1.
    /// </summary>
    internal class cMRU
    {
        private int _iMaxCount;
        private int _iCount;
        private string[] _sItems;

        public int MaxCount
        {
            get
            {
                return _iMaxCount;
            }
            set
            {
                _iMaxCount = value;
                // Shrinking MaxCount only lowers Count; the array keeps its size and the dropped
                // items stay in it unread.
                if (_iCount > _iMaxCount)
                {
                    _iCount = _iMaxCount;
                }
            }
        }

        public int Count
        {
            get
            {
                return _iCount;
            }
        }

        /// <summary>
        /// Index is 1-based like the storage; 0 returns the unused slot and indexes above Count can
        /// return stale items.
        /// </summary>
        public object this[int nIndex]
        {
            get
            {
                return _sItems[nIndex];
            }
        }

        public cMRU()
        {
            _iMaxCount = 16;
        }

        public void Add(string sItem)
        {
            int i;
            int nPos = 0;

            // First, search through the items to see if we already
            // have this item in the list.
            for (i = 1; i <= _iCount; i++)
            {
                // Binary (case-sensitive) comparison, so "A.txt" and "a.txt" are separate entries.
                if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(_sItems[i], sItem, false) == 0)
                {
                    nPos = i;
                    break;
                }
            }

            // If we found it, shuffle all the items before it down
            // one position.
            if (nPos > 0)
            {
                // Shifting only the items above the found one overwrites it, so a repeat moves to
                // the top without growing the list.
                for (i = nPos - 1; i >= 1; i--)
                {
                    _sItems[i + 1] = _sItems[i];
                }
            }
            // Otherwise, expand the list if it has room or shift
            // the rest of the items down one position to make
            // room.
            else
            {
                if (_iCount < _iMaxCount)
                {
                    _iCount = _iCount + 1;
                    // Array length is Count+1 because of the unused slot 0; e.g. Count 3 needs
                    // length 4.
                    Array.Resize(ref _sItems, _iCount + 1);
                }

                // When full, this shift pushes the last item off the end, dropping the oldest.
                for (i = _iCount - 1; i >= 1; i--)
                {
                    _sItems[i + 1] = _sItems[i];
                }
            }

            // Put the new item at the top of the list.
            _sItems[1] = sItem;
        }
    }
}
