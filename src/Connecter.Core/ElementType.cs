/*
 * Value object for an element type whose identity is its ID alone, while comparisons order by
 * OrderingPriority, so two types with the same ID but different priorities are equal yet can
 * compare unequal.
 */
using Connecter.Model;

namespace Connecter
{
    public class ElementType : ComparableValueObject<ElementType>, IOrderable
    {
        /// <summary>
        /// Sentinel built from the lowest int ID and the lowest double priority.
        /// </summary>
        public static readonly ElementType Emtpy = new ElementType(int.MinValue, double.MinValue);

        public ElementType(int id, double orderingPriority)
        {
            ID = id;
            OrderingPriority = orderingPriority;
        }

        public int ID { get; private set; }
        public double OrderingPriority { get; private set; }
        
        protected override bool EqualsCore(ElementType other)
        {
            return ID == other.ID;
        }

        protected override int GetHashCodeCore()
        {
            return ID.GetHashCode();
        }

        protected override int CompareToCore(ElementType other)
        {
            return OrderingPriority.CompareTo(other.OrderingPriority);
        }
    }
}
