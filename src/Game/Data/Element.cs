using System;

namespace Game.Data
{
    /// <summary>
    /// Base of every record with an id and a name (city, kingdom, general, equipment, order,
    /// scenario). Two elements are equal when they are the same object, or of the same type with
    /// the same Id; null compares equal only to null.
    /// </summary>
    [Serializable]
    public class Element
    {
        private short id;
        private string name;

        public short Id { get { return id; } set { id = value; } }

        public string Name { get { return name; } set { name = value; } }

        public override bool Equals(object obj)
        {
            Element other = obj as Element;
            if (Object.ReferenceEquals(other, null))
                return false;
            return Object.ReferenceEquals(this, other) || (GetType() == other.GetType() && id == other.id);
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public static bool operator ==(Element lhs, Element rhs)
        {
            if (Object.ReferenceEquals(lhs, rhs))
                return true;
            if (Object.ReferenceEquals(lhs, null) || Object.ReferenceEquals(rhs, null))
                return false;
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Element lhs, Element rhs)
        {
            return !(lhs == rhs);
        }
    }
}
