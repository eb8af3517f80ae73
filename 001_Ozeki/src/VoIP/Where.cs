using System;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Base for the places a register property can apply to. Subclasses define value equality.
	/// </summary>
	internal abstract class Where
	{

	}

	/// <summary>
	/// Stateless marker; all instances are equal to each other. The hash codes 1, 2 and 3 keep the
	/// three marker types apart.
	/// </summary>
	internal class R : Where
	{
		public override bool Equals(System.Object obj)
		{
			return obj is R;
		}

		public override int GetHashCode()
		{
			return 1;
		}
	}

	internal class r : Where
	{
		public override bool Equals(System.Object obj)
		{
			return obj is r;
		}

		public override int GetHashCode()
		{
			return 2;
		}
	}

	internal class c : Where
	{
		public override bool Equals(System.Object obj)
		{
			return obj is c;
		}

		public override int GetHashCode()
		{
			return 3;
		}
	}

	/// <summary>
	/// A closed range of response codes from Minimum to Maximum.
	/// </summary>
	internal class ResponseInverval : Where
	{
		/// <summary>
		/// Gets the minimum.
		/// </summary>
		/// <value>The minimum.</value>
		public int Minimum
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the maximum.
		/// </summary>
		/// <value>The maximum.</value>
		public int Maximum
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.ResponseInverval"/> class.
		/// </summary>
		/// <param name="min">Minimum.</param>
		/// <param name="max">Max.</param>
		public ResponseInverval(int min, int max)
		{
			Minimum = min;
			Maximum = max;
		}

		public override bool Equals(System.Object obj)
		{
			ResponseInverval bs = obj as ResponseInverval;
			if (bs == null)
			{
				return false;
			}

			return Minimum == bs.Minimum && Maximum == bs.Maximum;
		}

		public override int GetHashCode()
		{
			// Sum-based hash: (100,199) and (101,198) collide, but since equal ranges still hash
			// equally this only costs lookup speed.
			return 4 + Minimum + Maximum;
		}

		/// <summary>
		/// A whole response class, for example Nxx(4) gives 400 to 499. n is not range-checked.
		/// </summary>
		public static ResponseInverval Nxx(int n)
		{
			return new ResponseInverval(n * 100, n * 100 + 99);
		}
	}

	internal class ConcreteResponse : Where
	{
		/// <summary>
		/// Gets the response code.
		/// </summary>
		/// <value>The response code.</value>
		public int ResponseCode
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.ConcreteResponse"/> class.
		/// </summary>
		/// <param name="c">Response code.</param>
		public ConcreteResponse(int c)
		{
			ResponseCode = c;
		}

		public override bool Equals(System.Object obj)
		{
			ConcreteResponse bs = obj as ConcreteResponse;
			if (bs == null)
			{
				return false;
			}

			return ResponseCode == bs.ResponseCode;
		}

		public override int GetHashCode()
		{
			// The offset 5 keeps this family separate from the marker hashes 1 to 3 only for
			// negative codes; for example code 0 hashes to 5.
			return 5 + ResponseCode;
		}
	}
}
