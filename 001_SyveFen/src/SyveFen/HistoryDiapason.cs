/*
 * Holds two bar positions with their times and selection flags; both positions start at -1.
 */
using System;

namespace SyveFen
{
    public class HistoryDiapason
    {
        public int Firspos = -1;
        public int Secondpos = -1;
        public DateTime FistTime = new DateTime(2000, 1, 1);
        public DateTime SecondTime = new DateTime(2000, 1, 1);
        public bool FirstBarSelected;
        public bool SecondBarSelected;
    }
}
