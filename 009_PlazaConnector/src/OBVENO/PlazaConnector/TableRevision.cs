/*
 * Records one table's revision number under its name, as a mutable pair of properties with no
 * checks on either value.
 */
namespace OBVENO.PlazaConnector
{
    public class TableRevision
    {
        // XmlSerializer builds the list items through this one.
        public TableRevision() { }

        /// <summary>
        /// Sets both values together; a null name is kept as is.
        /// </summary>
        public TableRevision(string name, long revision)
        {
            Name = name;
            Revision = revision;
        }

        private string _name;
        private long _revision;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public long Revision
        {
            get { return _revision; }
            set { _revision = value; }
        }
    }
}
