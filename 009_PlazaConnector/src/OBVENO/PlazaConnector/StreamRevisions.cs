/*
 * Pairs a long LifeNum with a list of TableRevision entries; both are plain read-write properties.
 */
using System.Collections.Generic;

namespace OBVENO.PlazaConnector
{
    public class StreamRevisions
    {
        public StreamRevisions()
        {
            // The list starts empty, not null, so callers can add entries at once.
            Revisions = new List<TableRevision>();
        }

        private long _lifeNum;
        private List<TableRevision> _revisions;

        public long LifeNum
        {
            get { return _lifeNum; }
            set { _lifeNum = value; }
        }

        public List<TableRevision> Revisions
        {
            get { return _revisions; }
            set { _revisions = value; }
        }
    }
}
