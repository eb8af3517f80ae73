using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;

namespace Ozeki.Common
{
    #region Helper


    /// <summary>
    /// Implementation detail. This class supports the formatting infrastructure and is not intended to be used directly from your code.
    /// </summary>
    public interface IOzTuple
    {
        /// <summary>
        /// Implementation detail. This method supports the formatting infrastructure and is not intended to be used directly from your code.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)] // Hides it from intellisense and object browser
        string ToString(StringBuilder sb);

        /// <summary>
        /// Implementation detail. This method supports the formatting infrastructure and is not intended to be used directly from your code.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)] // Hides it from intellisense and object browser
        int GetHashCode(IEqualityComparer comparer);

        /// <summary>
        /// Implementation detail. Returns the size of the tuple as specified in its constructor.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)] // Hides it from intellisense and object browser
        int Size { get; }
    }

    #endregion

    #region OzTuple<...>

    /// <summary>
    /// Represents a 1-tuple, or single, object.
    /// </summary>
    /// <typeparam name="T1">The type of the tuple's only component.</typeparam>
    [Serializable]
    public class OzTuple<T1> : IStructuralEquatable, IStructuralComparable, IComparable, IOzTuple
    {
        /// <summary>
        /// Readonly, so equality and hash code stay fixed after construction, which keeps tuples
        /// usable as dictionary keys.
        /// </summary>
        private readonly T1 m_Item1;

        /// <summary>
        /// Initializes a new instance of the OzTuple class.
        /// </summary>
        /// <param name="item1">The value of the current OzTuple object's single component.</param>
        [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
        public OzTuple(T1 item1) 
        {
            m_Item1 = item1;
        }

        /// <summary>
        /// Returns a value indicating whether the current instance is equal to a specified object.
        /// </summary>
        /// <returns>
        /// true if the current instance is equal to the specified object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current instance.</param>
        public override bool Equals(object obj)
        {
            // Items are compared with their own Equals via EqualityComparer<object>.Default, so
            // distinct instances with equal items are equal.
            return ((IStructuralEquatable)this).Equals(obj, EqualityComparer<object>.Default);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current instance.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            // Uses the same default comparer as Equals, so equal tuples always hash alike.
            return ((IStructuralEquatable)this).GetHashCode(EqualityComparer<object>.Default);            
        }

        int IStructuralComparable.CompareTo(object other, IComparer comparer)
        {
            // A null is ordered before any tuple, so this instance compares greater.
            if (other == null) return 1;

            OzTuple<T1> objTuple = other as OzTuple<T1>;
            if (objTuple == null)
            {
                // Another type, including a tuple with different type arguments, is rejected
                // rather than ordered.
                throw new ArgumentException();
            }
            
            // The given comparer decides the order; IComparable.CompareTo passes
            // Comparer<object>.Default.
            return comparer.Compare(this.m_Item1, objTuple.m_Item1);
        }

        bool IStructuralEquatable.Equals(object other, IEqualityComparer comparer)
        {
            // Null, another type or a tuple with different type arguments is never equal; an
            // instance of a derived class passes the cast and is compared by items.
            if (other == null) return false;

            OzTuple<T1> objTuple = other as OzTuple<T1>;
            if (objTuple == null)
            {
                return false;
            }
            
            return comparer.Equals(this.m_Item1, objTuple.m_Item1);
        }

        int IStructuralEquatable.GetHashCode(IEqualityComparer comparer)
        {
            // With one item the hash is the comparer's hash of that item.
            return comparer.GetHashCode(m_Item1);            
        }

        int IComparable.CompareTo(object obj)
        {
            // The default comparer needs items implementing IComparable, otherwise it throws
            // ArgumentException.
            return ((IStructuralComparable)this).CompareTo(obj, Comparer<object>.Default);
        }

        int IOzTuple.GetHashCode(IEqualityComparer comparer)
        {
            return ((IStructuralEquatable)this).GetHashCode(comparer);
        }

        string IOzTuple.ToString(StringBuilder sb)
        {
            // The caller must already have written "("; this appends the item and the closing
            // parenthesis, e.g. "(5)". A null item appends nothing, giving "()".
            sb.Append(this.m_Item1);
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a string that represents the value of this OzTuple instance.
        /// </summary>
        /// <returns>The string representation of this OzTuple object.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            // ToString(StringBuilder) returns the whole builder, so the opening parenthesis
            // written here is part of the result.
            return ((IOzTuple)this).ToString(sb);
        }

        /// <summary>
        /// Gets the value of the OzTuple object's single component.
        /// </summary>
        /// <returns>The value of the current OzTuple object's single component.</returns>
        public T1 Item1 
        {
            [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
            get { return m_Item1; }
        }

        /// <summary>
        /// Implementation detail. This method supports the formatting infrastructure and is not intended to be used directly from your code.
        /// </summary>
        /// <returns>Tuple size.</returns>
        int IOzTuple.Size
        {
            // Matches the number of type parameters.
            get { return 1; }
        }
    }

    /// <summary>
    /// Represents a 2-tuple, or pair.
    /// </summary>
    /// <typeparam name="T1">The type of the tuple's first component.</typeparam>
    /// <typeparam name="T2">The type of the tuple's second component.</typeparam>
    [Serializable]
    public class OzTuple<T1, T2> : IStructuralEquatable, IStructuralComparable, IComparable, IOzTuple
    {
        private readonly T1 m_Item1;
        private readonly T2 m_Item2;

        /// <summary>
        /// Initializes a new instance of the OzTuple class.
        /// </summary>
        /// <param name="item1">The value of the current OzTuple object's first component.</param>
        /// <param name="item2">The value of the current OzTuple object's second component.</param>
        [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
        public OzTuple(T1 item1, T2 item2) 
        {
            m_Item1 = item1;
            m_Item2 = item2;            
        }
        /// <summary>
        /// Returns a value indicating whether the current instance is equal to a specified object.
        /// </summary>
        /// <returns>
        /// true if the current instance is equal to the specified object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current instance.</param>
        public override bool Equals(object obj)
        {
            // Same rules as the single-item tuple: item-wise Equals with the default comparer and
            // an exact generic type match.
            return ((IStructuralEquatable)this).Equals(obj, EqualityComparer<object>.Default);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current instance.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            return ((IStructuralEquatable)this).GetHashCode(EqualityComparer<object>.Default);            
        }

        int IStructuralComparable.CompareTo(object other, IComparer comparer)
        {
            if (other == null) return 1;

            OzTuple<T1, T2> objTuple = other as OzTuple<T1, T2>;
            if (objTuple == null)
            {
                throw new ArgumentException();
            }
            int c = 0;

            // Lexicographic order: the first item decides unless it ties, e.g. (1, 9) sorts before
            // (2, 0).
            c = comparer.Compare(this.m_Item1, objTuple.m_Item1);
            if (c != 0) return c;

            return comparer.Compare(this.m_Item2, objTuple.m_Item2);
        }

        bool IStructuralEquatable.Equals(object other, IEqualityComparer comparer)
        {
            if (other == null) return false;

            OzTuple<T1, T2> objTuple = other as OzTuple<T1, T2>;
            if (objTuple == null)
            {
                return false;
            }
            
            // && stops at the first unequal item, so later items are not compared.
            return comparer.Equals(this.m_Item1, objTuple.m_Item1) &&
                   comparer.Equals(this.m_Item2, objTuple.m_Item2);
        }

        int IStructuralEquatable.GetHashCode(IEqualityComparer comparer)
        {
            // Items are hashed with the comparer given, so the result matches Equals only when
            // that same comparer is used there.
            return OzTuple.CombineHashCodes(comparer.GetHashCode(m_Item1), 
                                    comparer.GetHashCode(m_Item2));            
        }

        int IComparable.CompareTo(object obj)
        {
            return ((IStructuralComparable)this).CompareTo(obj, Comparer<object>.Default);
        }

        int IOzTuple.GetHashCode(IEqualityComparer comparer)
        {
            return ((IStructuralEquatable)this).GetHashCode(comparer);
        }

        string IOzTuple.ToString(StringBuilder sb)
        {
            // Output has the form "(a, b)", e.g. "(cam, 554)" for a SplitAddress result.
            sb.Append(this.m_Item1);
            sb.Append(", ");
            sb.Append(this.m_Item2);
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a string that represents the value of this OzTuple instance.
        /// </summary>
        /// <returns>The string representation of this OzTuple object.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            return ((IOzTuple)this).ToString(sb);
        }
        
        /// <summary>
        /// Gets the value of the OzTuple object's first component.
        /// </summary>
        /// <returns>The value of the current OzTuple object's first component.</returns>
        public T1 Item1 
        {
            [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
            get { return m_Item1; }
        }
        /// <summary>
        /// Gets the value of the OzTuple object's second component.
        /// </summary>
        /// <returns>The value of the current OzTuple object's second component.</returns>
        public T2 Item2 
        {
            [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
            get { return m_Item2; }
        }

        /// <summary>
        /// Implementation detail. This method supports the formatting infrastructure and is not intended to be used directly from your code.
        /// </summary>
        int IOzTuple.Size
        {
            // Matches the two type parameters.
            get { return 2; }
        }
    }

    /// <summary>
    /// Represents a 3-tuple, or triple.
    /// </summary>
    /// <typeparam name="T1">The type of the tuple's first component.</typeparam>
    /// <typeparam name="T2">The type of the tuple's second component.</typeparam>
    /// <typeparam name="T3">The type of the tuple's third component.</typeparam>
    [Serializable]
    public class OzTuple<T1, T2, T3> : IStructuralEquatable, IStructuralComparable, IComparable, IOzTuple
    {
        private readonly T1 m_Item1;
        private readonly T2 m_Item2;
        private readonly T3 m_Item3;

        /// <summary>
        /// Initializes a new instance of the OzTuple class.
        /// </summary>
        /// <param name="item1">The value of the current OzTuple object's first component.</param>
        /// <param name="item2">The value of the current OzTuple object's second component.</param>
        /// <param name="item3">The value of the current OzTuple object's third component.</param>
        [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
        public OzTuple(T1 item1, T2 item2, T3 item3) 
        {
            m_Item1 = item1;
            m_Item2 = item2;
            m_Item3 = item3;
        }
        /// <summary>
        /// Returns a value indicating whether the current instance is equal to a specified object.
        /// </summary>
        /// <returns>
        /// true if the current instance is equal to the specified object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current instance.</param>
        public override bool Equals(object obj)
        {
            // Same rules as the smaller tuples: item-wise Equals with the default comparer and an
            // exact generic type match.
            return ((IStructuralEquatable)this).Equals(obj, EqualityComparer<object>.Default);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current instance.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            return ((IStructuralEquatable)this).GetHashCode(EqualityComparer<object>.Default);            
        }

        int IStructuralComparable.CompareTo(object other, IComparer comparer)
        {
            if (other == null) return 1;

            OzTuple<T1, T2, T3> objTuple = other as OzTuple<T1, T2, T3>;
            if (objTuple == null)
            {
                throw new ArgumentException();
            }
            int c = 0;

            // Items are compared in order 1, 2, 3; a later item matters only when all earlier ones
            // tie, e.g. (1, 2, 9) sorts before (1, 3, 0).
            c = comparer.Compare(this.m_Item1, objTuple.m_Item1);
            if (c != 0) return c;

            c = comparer.Compare(this.m_Item2, objTuple.m_Item2);
            if (c != 0) return c;

            return comparer.Compare(this.m_Item3, objTuple.m_Item3);
        }

        bool IStructuralEquatable.Equals(object other, IEqualityComparer comparer)
        {
            if (other == null) return false;

            OzTuple<T1, T2, T3> objTuple = other as OzTuple<T1, T2, T3>;
            if (objTuple == null)
            {
                return false;
            }
            
            // Stops at the first unequal item, so later items are not compared.
            return comparer.Equals(this.m_Item1, objTuple.m_Item1) &&
                   comparer.Equals(this.m_Item2, objTuple.m_Item2) &&
                   comparer.Equals(this.m_Item3, objTuple.m_Item3);
        }

        int IStructuralEquatable.GetHashCode(IEqualityComparer comparer)
        {
            // The hash matches Equals only when the same comparer is used for both.
            return OzTuple.CombineHashCodes(comparer.GetHashCode(m_Item1), 
                                    comparer.GetHashCode(m_Item2),
                                    comparer.GetHashCode(m_Item3));            
        }

        int IComparable.CompareTo(object obj)
        {
            return ((IStructuralComparable)this).CompareTo(obj, Comparer<object>.Default);
        }

        int IOzTuple.GetHashCode(IEqualityComparer comparer)
        {
            return ((IStructuralEquatable)this).GetHashCode(comparer);
        }

        string IOzTuple.ToString(StringBuilder sb)
        {
            // Output has the form "(a, b, c)"; null items appear as empty text, e.g. "(1, , 3)".
            sb.Append(this.m_Item1);
            sb.Append(", ");
            sb.Append(this.m_Item2);
            sb.Append(", ");
            sb.Append(this.m_Item3);
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a string that represents the value of this OzTuple instance.
        /// </summary>
        /// <returns>The string representation of this OzTuple object.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            return ((IOzTuple)this).ToString(sb);
        }
        
        /// <summary>
        /// Gets the value of the OzTuple object's first component.
        /// </summary>
        /// <returns>The value of the current OzTuple object's first component.</returns>
        public T1 Item1 
        {
            [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
            get { return m_Item1; }
        }
        /// <summary>
        /// Gets the value of the OzTuple object's second component.
        /// </summary>
        /// <returns>The value of the current OzTuple object's second component.</returns>
        public T2 Item2 
        {
            [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
            get { return m_Item2; }
        }
        /// <summary>
        /// Gets the value of the OzTuple object's third component.
        /// </summary>
        /// <returns>The value of the current OzTuple object's third component.</returns>
        public T3 Item3 
        {
            [TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
            get { return m_Item3; }
        }

        /// <summary>
        /// Implementation detail. This method supports the formatting infrastructure and is not intended to be used directly from your code.
        /// </summary>
        int IOzTuple.Size
        {
            // Matches the three type parameters.
            get { return 3; }
        }
    }

    #endregion
    
}
