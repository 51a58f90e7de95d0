/*
 * Holds a communication object's definition. Position, size and type are fixed at construction,
 * while the priority and six enable flags can change afterwards; the product database sets these
 * flags in object initializers.
 */
using MELMENEX.jaltaLor.PDBEnums;

namespace MELMENEX.jaltaLor.ProductData
{
    /// <summary>
    /// Definition of a communication object: its place in the object table, size, priority and flags.
    /// </summary>
    public class CommunicationObject : Element
    {
        uint position;
        ObjectSize size;
        ObjectType type;
        byte priority;

        public CommunicationObject(uint position, ObjectSize size, ObjectType type, byte priority, string nameResourceID)
        {
            this.position = position;
            this.size = size;
            this.type = type;
            this.priority = priority;
            this.NameResourceID = nameResourceID;
        }

        public uint Position
        {
            get { return position; }
        }

        public ObjectSize Size
        {
            get { return size; }
        }

        public ObjectType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Priority is the only constructor value that can be changed later, and any byte is
        /// accepted here without a range check.
        /// </summary>
        public byte Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        /// <summary>
        /// All six flags start false, so a product turns on only the ones its object needs.
        /// </summary>
        public bool CommunicationEnable { get; set; }
        public bool ReadEnable { get; set; }
        public bool WriteEnable { get; set; }
        public bool TransmitEnable { get; set; }
        public bool ReadOnInitEnable { get; set; }
        public bool ResponseUpdateEnable { get; set; }
    }
}
