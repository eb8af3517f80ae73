namespace Ozeki.VoIP
{
    /// <summary>
    /// A header carried inside a URI, printed as "name" or "name=value".
    /// </summary>
    public class UriHeader : ISIPCloneable<UriHeader>, ISIPMessagePart
    {
		/// <summary>
		/// Gets the name of the header.
		/// </summary>
		/// <value>The name of the header.</value>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the value of the header. It can be null.
		/// </summary>
		/// <value>The value of the header.</value>
		public string Value
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.UriHeader"/> class.
		/// </summary>
		/// <param name="name">Name.</param>
		public UriHeader(string name)
		{
			Name = name;
			Value = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ozeki.VoIP.UriHeader"/> class.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="value">Value.</param>
		public UriHeader(string name, string value)
		{
			Name = name;
			Value = value;
		}
		
		public UriHeader SIPClone()
		{
			return new UriHeader(Name, Value);
		}

        public string SIPStringPart()
		{
			// A null value prints only the name, while an empty value prints "name=".
			if (Value == null)
			{
				return Name;
			}

			return Name + "=" + Value;
		}
		
		/// <summary>
		/// Name comparison is case-sensitive and a null Name throws. Value compares null-safely.
		/// GetHashCode is not overridden, so equal headers can land in different hash buckets.
		/// </summary>
		public override bool Equals(System.Object obj)
	    {
	        UriHeader bs = obj as UriHeader;
	        if (bs == null)
	        {
	            return false;
	        }

			if (!Name.Equals(bs.Name))
			{
				return false;
			}

			if (!string.Equals(Value, bs.Value))
			{
				return false;
			}

	        return true;
	    }
	}
}
