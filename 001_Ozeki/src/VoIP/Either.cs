namespace Ozeki.VoIP
{
    using System;

    /// <summary>
    /// Holds exactly one of two reference values, tagged Left or Right, and can only be created
    /// through the Left and Right factories. Equality, hashing and text use only the side that is
    /// set.
    /// </summary>
    public sealed class Either<F, S> where F : class
                           where S : class
    {
        public F LeftValue { get; private set; }
        public S RightValue { get; private set; }
        public bool IsLeft { get; private set; }
        public bool IsRight { get; private set; }

        public static Either<F, S> Left(F left)
        {
            return new Either<F, S>(left);
        }

        public static Either<F, S> Right(S right)
        {
            return new Either<F, S>(right);
        }

        private Either(F left)
        {
            IsLeft = true;
            IsRight = false;
            LeftValue = left;
        }

        private Either(S right)
        {
            IsLeft = false;
            IsRight = true;
            RightValue = right;
        }

        public override bool Equals(object obj)
        {
            if (obj == this) return true;

            Either<F, S> eObj = obj as Either<F, S>;
            if (eObj == null) return false;

            // A Left and a Right are never equal, even when their values match.
            if (IsLeft != eObj.IsLeft) return false;

            // Value equality is delegated to the stored object's Equals, so equality is no
            // stricter than that of F or S.
            if (IsLeft) return LeftValue.Equals(eObj.LeftValue);
            return RightValue.Equals(eObj.RightValue);
        }

        public override int GetHashCode()
        {
            if (IsLeft)
            {
                // A null value on the set side hashes to 0, matching the result for other nulls.
                if (LeftValue == null) return 0;
                return LeftValue.GetHashCode();
            }
            else
            {
                if (RightValue == null) return 0;
                return RightValue.GetHashCode();
            }
        }

        public override string ToString()
        {
            if (IsLeft) return "Left " + LeftValue.ToString();
            return "Right " + RightValue.ToString();
        }
    }
}
