using System;
using SQLite;

namespace Race2
{
    /// <summary>
    /// One saved run: the table row in the database and, through ToString, the row of a backup
    /// file.
    /// </summary>
    public class Run
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public DateTime RaceUtcDateTime { get; set; }
        public Unit Unit { get; set; }
        public string Name { get; set; }
        public Type Type1 { get; set; }
        public double StartSpeed1 { get; set; }
        public double EndSpeed1 { get; set; }
        public double EndDistance1 { get; set; }
        public double StartAltitude1 { get; set; }
        public double EndAltitude1 { get; set; }
        public double Time1 { get; set; }
        public double GpsAccurancy1 { get; set; }
        public Type Type2 { get; set; }
        public double StartSpeed2 { get; set; }
        public double EndSpeed2 { get; set; }
        public double EndDistance2 { get; set; }
        public double StartAltitude2 { get; set; }
        public double EndAltitude2 { get; set; }
        public double Time2 { get; set; }
        public double GpsAccurancy2 { get; set; }

        [Ignore]
        public string DisplayRun { get; set; }
        [Ignore]
        public string DisplayTimer { get; set; }

        /// <summary>
        /// The twenty fields of the export header, in its order and separated by ';'. Numbers and
        /// the date are written with the invariant culture, so ImportPopup reads them back on
        /// every device locale.
        /// </summary>
        public override string ToString()
        {
            return FormattableString.Invariant($"{ID};{RaceUtcDateTime:yyyy-MM-ddTHH:mm:ss.fffffff};{Unit};{Name};{Type1};{StartSpeed1};{EndSpeed1};{EndDistance1};{StartAltitude1};{EndAltitude1};{Time1};{GpsAccurancy1};{Type2};{StartSpeed2};{EndSpeed2};{EndDistance2};{StartAltitude2};{EndAltitude2};{Time2};{GpsAccurancy2}");
        }
    }
}
