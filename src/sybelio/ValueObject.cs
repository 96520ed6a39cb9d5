using System;


namespace sybelio
{
  /// <summary>
  /// The constraint lets subclasses compare as their own type. Derived types supply equality and
  /// hash code through the two Core members, and these must agree.
  /// </summary>
  public abstract class ValueObject<T> : IEquatable<T> where T : ValueObject<T>
  {  
    protected abstract bool EqualsCore(T other);
    
    //
    //
    //

    public override bool Equals(object obj)
    {
      // 'obj' is null?
      if (obj == null)
      {
        return false;
      }

      // If both references point to the same object, then they have to be equal!
      // This is nice for the better comparison speed
      if (object.ReferenceEquals(this, obj))
      {
        return true;
      }
      
      // An object of any other type gives null here and so is never equal.
      T typedObj = obj as T;

      if (typedObj == null)
      {
        return false;
      }

      return this.EqualsCore(typedObj);
    }

    public bool Equals(T other)
    {
      if (other == null)
      {
        return false;
      }

      return object.ReferenceEquals(this, other) || this.EqualsCore(other);
    }
    
    protected abstract int GetHashCodeCore();
    
    public override int GetHashCode()
    {
      return GetHashCodeCore();
    }
    
    public static bool operator ==(ValueObject<T> lhs, ValueObject<T> rhs)
    {
      // Two nulls are equal and a null against a non-null is not, so Equals is never called on
      // null.
      if (object.ReferenceEquals(lhs, null))
      {
        return object.ReferenceEquals(rhs, null);
      }

      return lhs.Equals(rhs);
    }

    public static bool operator !=(ValueObject<T> lhs, ValueObject<T> rhs)
    {
      return !(lhs == rhs);
    }
  }
}
