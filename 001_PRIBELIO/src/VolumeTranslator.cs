/*
 * Pairs an integer dB value with a display string for it. The constructor sets both, the
 * properties can replace either, and no conversion between them happens here.
 */
using System;

namespace PRIBELIO
{
    public class VolumeTranslator
    {
        private int _db;
        private String _dbDisplay;
        public VolumeTranslator(int db, String dbDisplay)
        {
            _db = db;
            _dbDisplay = dbDisplay;
        }

        public int Db
        {
            get { return _db; }
            set { _db = value; }
        }

        public String Display
        {
            get { return _dbDisplay; }
            set { _dbDisplay = value; }
        }
    }
}
