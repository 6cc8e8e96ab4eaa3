/*
 * Serializable wrappers for result rows. The base class carries the marked, selected and result-id
 * state, and the generic subclass adds the wrapped object, which is set once in the constructor
 * and is read-only from outside.
 */
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco
{
    [DataContract]
    public class Record
    {
        [DataMember]
        public virtual bool MarkedRecord { get; set; }

        [DataMember]
        public virtual bool SelectedRecord { get; set; }

        [DataMember]
        public virtual int ResultRecordId { get; set; }
    }

    [DataContract]
    public class Record<P> : Record
    {
        [DataMember]
        public virtual P Poco { get; private set; }

        public Record(P poco)
        {
            this.Poco = poco;
        }
    }
}
