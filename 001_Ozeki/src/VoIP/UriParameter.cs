namespace Ozeki.VoIP
{
    /// <summary>
    /// A URI parameter, printed as "name" or "name=value".
    /// </summary>
    public class UriParameter : ISIPCloneable<UriParameter>, ISIPMessagePart
	{
		/// <summary>
		/// Gets the name of the parameter.
		/// </summary>
		/// <value>The name of the parameter.</value>
		public virtual string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the value of the parameter. It can be null.
		/// </summary>
		/// <value>The value of the parameter.</value>
		public string Value
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.UriParameter"/> class.
		/// </summary>
		/// <param name="name">Name.</param>
		public UriParameter(string name)
		{
			Name = name;
			Value = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.UriParameter"/> class.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="value">Value.</param>
		public UriParameter(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public UriParameter SIPClone()
		{
			return new UriParameter(Name, Value);
		}

        public string SIPStringPart()
		{
			// A null value prints only the name, while an empty value prints "name=", so the two
			// stay distinct.
			if (Value == null)
			{
				return Name;
			}

			return Name + "=" + Value;
		}

		/// <summary>
		/// Uses string == on both parts, so this is ordinal, case-sensitive and null-safe.
		/// GetHashCode is not overridden.
		/// </summary>
		public override bool Equals(System.Object obj)
	    {
	        var bs = obj as UriParameter;
	        if (bs == null)
	        {
	            return false;
	        }

			if (Name != bs.Name)
			{
				return false;
			}

			if (Value != bs.Value)
			{
				return false;
			}

	        return true;
	    }
	}
}
